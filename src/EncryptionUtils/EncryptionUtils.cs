/*
 * Implements RSA over 64-bit integers. generateVars derives the modulus n, the exponent modulus b
 * as lcm(p1-1, p2-1) and the private exponent d, while setVars and the constructors take ready
 * values. The extended Euclid routines leave their coefficients in shared fields, and generateVars
 * reads those fields right after the call. encode and decode read a 2, 4 or 8 byte block as one
 * number below n and raise it to e or d modulo n through modpow.
 */
using System;
using System.Text;
using System.Numerics;

namespace EncryptionUtils
{
    public enum EncodeType
    {
        AES,
        RSA
    };

    public class BlackBox : EncryptionRoutine
    {
        public long p1 = 29;
        public long p2 = 41;
        public long n = 1189;
        public long e = 3;
        public long b = 280;
        /// <summary>
        /// The defaults fit together: n = 29*41 = 1189, b = lcm(28, 40) = 280, and 3*187 = 561 =
        /// 2*280 + 1, so d inverts e modulo b.
        /// </summary>
        public long d = 187;
        public long gcd = 0;
        public long lcm = 0;
        /// <summary>
        /// After findGcd returns, lastX and lastY hold the coefficients of its first and second
        /// arguments; X and Y are its working pair.
        /// </summary>
        public long lastX = 1;
        public long lastY = 0;
        public long X = 0;
        public long Y = 1;
        public string debug = "";
        public long quotient = 0;
        public long lres = 0;

        private ulong modpow(ulong b, long e, long m)
        {
            ulong _b = b;
            ulong _e = (ulong)e;
            ulong _m = (ulong)m;

            ulong result = 1;

            while (_e > 0)
            {
                if ((_e & 1) > 0)
                {
                    // The products go through BigInteger because two residues near 2^64 would
                    // overflow ulong before the modulo is taken.
                    result = (ulong)((BigInteger)result * _b % _m);
                }

                _e >>= 1;
                _b = (ulong)((BigInteger)_b * _b % _m);
            }

            return result;
        }

        public void setVars(long P1, long P2, long N, long E, long D)
        {
            p1 = P1;
            p2 = P2;
            n = N;
            e = E;
            d = D;
        }

        public BlackBox()
        {
        }

        public BlackBox (long P1, long P2, long N, long E, long D)
        {
            p1 = P1;
            p2 = P2;
            n = N;
            e = E;
            d = D;
        }

        public long oldEncode (long b)
        {
            return (long)modpow((ulong)b, e, n);
        }

        public long oldDecode(long b)
        {
            return (long)modpow((ulong)b, d, n);
        }

        public void generateVars(long P1, long P2, long E)
        {
            p1 = P1;
            p2 = P2;
            n = p1 * p2;
            e = E;

            // findLcm also calls findGcd, so it must run first; the next call then overwrites
            // lastX with the coefficient of e.
            b = findLcm(p1 - 1, p2 - 1);
            gcd = findGcd(e, b);

            // With e=3 and b=280, lastX ends as -93, since 3*(-93) + 280 = 1. The loop's first
            // pass leaves test unchanged and later passes add b, so the result is 187.
            d = lastX;
            long k = 0;
            long test = d;
            while (test < 0)
            {
                test = d + b*(k);
                k += 1;
            }
            d = test;
        }

        private long findLcm(long a, long b)
        {
            return a * b / findGcd(a, b);
        }

        /// <summary>
        /// Extended Euclid kept in locals: it returns the gcd and writes the coefficients of a and
        /// b to lastX and lastY only at the end.
        /// </summary>
        private long findGcd2(long a, long b)
        {
            long newX = 1;
            long newY = 0;
            long newR = a;
            long lX = 0;
            long lY = 1;

            while (b != 0)
            {
                var quotient = newR / b;
                var tempX = newX - quotient * lX;
                var tempY = newY - quotient * lY;
                var tempR = newR - quotient * b;
                newX = lX;
                newY = lY;
                newR = b;
                lX = tempX;
                lY = tempY;
                b = tempR;
            }


            lastX = newX;
            lastY = newY;

            return newR;
        }

        /// <summary>
        /// Runs the same extended Euclid, but it keeps its running state in the shared fields. aa
        /// holds the last nonzero remainder.
        /// </summary>
        private long findGcd(long a, long b)
        {
            long aa = 0;

            quotient = 0;

            long lR = 0;
            X = 0;
            lastX = 1;

            Y = 1;
            lastY = 0;

            while (b != 0)
            {
                aa = b;

                quotient = a / b;

                // Modulo
                b = a % b;

                a = aa;

                lR = X;
                X = lastX - quotient * X;
                lastX = lR;

                lR = Y;
                Y = lastY - quotient * Y;
                lastY = lR;
            }

            return aa;                       // this is our gcd
        }

        public override byte[] encode(byte[] b)
        {
            ulong i = 0;

            if (b.Length == 8)
                i = BitConverter.ToUInt64(b, 0);
            else if (b.Length == 4)
                i = BitConverter.ToUInt32(b, 0);
            else if (b.Length == 2)
                i = BitConverter.ToUInt16(b, 0);
            else
                return null;

            // A value of n or more can't come back from mod n, so it is refused like a bad size.
            if (i >= (ulong)n)
                return null;

            // GetBytes of a ulong gives 8 bytes, so the output is 8 bytes for every accepted input
            // size, and decode accepts that length.
            return BitConverter.GetBytes(modpow(i, e, n));
        }

        public override byte[] decode(byte[] b) 
        {
            ulong i = 0;

            if (b.Length == 8)
                i = BitConverter.ToUInt64(b, 0);
            else if (b.Length == 4)
                i = BitConverter.ToUInt32(b, 0);
            else if (b.Length == 2)
                i = BitConverter.ToUInt16(b, 0);
            else
                return null;

            if (i >= (ulong)n)
                return null;

            return BitConverter.GetBytes(modpow(i, d, n));
        }
    }
}
