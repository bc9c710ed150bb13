using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using TheVaultLib;

namespace EncryptionUtils
{
    /// <summary>
    /// This class is used to randomize encrytpion for a particular file
    /// </summary>
    ///
    public class EncrytionMatrix
    {
        /// <summary>
        /// This is both the number of routines built and the minimum number of profile values
        /// required. Entry i always reads p.data[i], for i from 0 to 127.
        /// </summary>
        const int MAX = 128;

        /// <summary>
        /// encryption matrix.  each routine uses its own key, produced by the profile
        /// </summary>
        public  EncryptionRoutine[] bbArray;
        /// <summary>
        /// Passed unchanged as the last argument to every RijndaelEnhanced. It stays 0 when the
        /// parameterless constructor is used.
        /// </summary>
        public int size;
        /// <summary>
        /// With this default, init returns at once, so only a matrix set to AES gets routines.
        /// </summary>
        public EncodeType type = EncodeType.RSA;

        /// <summary>
        /// The type decides whether init builds anything. KeySize is stored as size and passed to
        /// each routine.
        /// </summary>
        public EncrytionMatrix( EncodeType t, int KeySize)
        {
            type = t;
            size = KeySize;

        }

        /// <summary>
        /// Leaves type as RSA and size as 0. Both must be set through the public fields before init
        /// will build routines with a chosen size.
        /// </summary>
        public EncrytionMatrix()
        {
            

        }
                

        /// <summary>
        /// provide a profile to init.
        /// this will generate the 128 encryption items to use
        /// </summary>

        public void init(TheVaultLib.Profile p)
        {
            // With any type other than AES, init does nothing, so bbArray keeps its previous
            // value. A matrix made with the parameterless constructor keeps the default RSA type
            // and therefore builds nothing unless type is set first.
            if (type != EncodeType.AES)
                return;
            
            // verify vector size
            if (p.data.Length < MAX)
            {

                // When the profile holds fewer than 128 values, init returns silently and bbArray
                // is left as it was. This is null if init has never built it. Values past index
                // 127 are ignored. A null p or p.data throws NullReferenceException on the Length
                // check.
                return;
            }

            // A new array replaces any earlier one, so calling init again rebuilds all 128
            // routines. The array is created as RijndaelEnhanced[] and then held through an
            // EncryptionRoutine[] field. Under array covariance, storing any other
            // EncryptionRoutine subtype into it throws ArrayTypeMismatchException.
            bbArray = new RijndaelEnhanced[MAX];

            // asserting this key has access
            KeyContainerPermission permission = new KeyContainerPermission(PermissionState.Unrestricted);
            // The assert lets the 128 constructors below run even when callers further up the
            // stack lack key container permission. It stays in effect for this method's frame
            // until RevertAssert or until the method exits, including by an exception.
            permission.Assert();

            // group 1 - 128, hard code to make sure they are always generated the same
            bbArray[0] = new RijndaelEnhanced("23399,55339,1294877261,2433829," + p.data[0], p.data[0] + "57454405ABCDFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN,size);
            // From this entry onward there is no comma before the profile value, so it joins the
            // last number directly. If p.data[1] renders as 5, the first argument ends in
            // "18068995". Entry 0 is the only one with a separating comma.
            bbArray[1] = new RijndaelEnhanced("883,1350743,1192706069,1806899" + p.data[1], p.data[1] + "13388155abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[2] = new RijndaelEnhanced("701,2292463,1607016563,2234009" + p.data[2], p.data[2] + "30374989ABCDFGh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[3] = new RijndaelEnhanced("3119,213589,666184091,2538377" + p.data[3], p.data[3] + "4648057abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[4] = new RijndaelEnhanced("8011,468191,3750678101,494873" + p.data[4], p.data[4] + "903037ABCDEFGHI", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[5] = new RijndaelEnhanced("701,1731721,1213936421,523519" + p.data[5], p.data[5] + "9519079ABCDEFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[6] = new RijndaelEnhanced("2334281,607,1416908567,129281" + p.data[6], p.data[6] + "8980001abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[7] = new RijndaelEnhanced("5233,432401,2262754433,1981883" + p.data[7], p.data[7] + "2259747abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[8] = new RijndaelEnhanced("281,314603,88403443,1735469" + p.data[8], p.data[8] + "8502069ABCDEFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[9] = new RijndaelEnhanced("1153,709769,818363657,296117" + p.data[9], p.data[9] + "8375837abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
  
            // Every entry follows the same pattern: fixed text with p.data[i], then p.data[i] with
            // fixed text, and the same minimum and maximum salt lengths and size. Only the
            // literals and the index differ.
            bbArray[10] = new RijndaelEnhanced("22679,38201,866360479,1433573" + p.data[10], p.data[10] + "58723437ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[11] = new RijndaelEnhanced("6899,278191,1919239709,769729" + p.data[11], p.data[11] + "99080009abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[12] = new RijndaelEnhanced("198997,7877,1567499369,1692461" + p.data[12], p.data[12] + "56854137ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[13] = new RijndaelEnhanced("65687,2957,194236459,2641459" + p.data[13], p.data[13] + "2785283abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[14] = new RijndaelEnhanced("2113109,1699,3590172191,150707" + p.data[14], p.data[14] + "82306851ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[15] = new RijndaelEnhanced("198139,13751,2724609389,1435457" + p.data[15], p.data[15] + "84987593ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[16] = new RijndaelEnhanced("751,1284659,964778909,1589207" + p.data[16], p.data[16] + "10523093abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[17] = new RijndaelEnhanced("1080557,2861,3091473577,1775243" + p.data[17], p.data[17] + "75354887ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[18] = new RijndaelEnhanced("631537,5479,3460191223,818099" + p.data[18], p.data[18] + "08531691ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            // The fixed texts and the index each entry reads decide the arguments of routine i.
            // Editing a literal or moving an entry to another index gives that slot different
            // arguments. Any other profile then produces a different matrix from the one produced
            // before the edit.
            bbArray[19] = new RijndaelEnhanced("5413,358441,1940241133,47419" + p.data[19], p.data[19] + "30817659abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[20] = new RijndaelEnhanced("2749,406591,1117718659,1587577" + p.data[20], p.data[20] + "50959173ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[21] = new RijndaelEnhanced("628753,227,142726931,757241" + p.data[21], p.data[21] + "2422617abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[22] = new RijndaelEnhanced("23977,101611,2436326947,1468403" + p.data[22], p.data[22] + "5359507abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[23] = new RijndaelEnhanced("883577,1013,895063501,2092897" + p.data[23], p.data[23] + "20450289ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[24] = new RijndaelEnhanced("523,148439,77633597,500887" + p.data[24], p.data[24] + "4384951abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
  
            bbArray[25] = new RijndaelEnhanced("157259,24859,3909301481,1074329" + p.data[25], p.data[25] + "770103205ABCDEF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[26] = new RijndaelEnhanced("281,368233,103473473,2519977" + p.data[26], p.data[26] + "1319913abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[27] = new RijndaelEnhanced("393137,9743,3830333791,1038187" + p.data[27], p.data[27] + "80470883ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[28] = new RijndaelEnhanced("8609,157483,1355771147,1300237" + p.data[28], p.data[28] + "13760677abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[29] = new RijndaelEnhanced("19843,59387,1178416241,77711" + p.data[29], p.data[29] + "13252939ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[30] = new RijndaelEnhanced("9901,329801,3265359701,1501207" + p.data[30], p.data[30] + "5404943abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[31] = new RijndaelEnhanced("2280413,229,522214577,760129" + p.data[31], p.data[31] + "5939293ABCDEFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[32] = new RijndaelEnhanced("1043177,2707,2823880139,2513047" + p.data[32], p.data[32] + "95271967abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[33] = new RijndaelEnhanced("56633,33503,1897375399,507119" + p.data[33], p.data[33] + "94388111ABCDEFG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[34] = new RijndaelEnhanced("2157151,1879,4053286729,402277" + p.data[34], p.data[34] + "02883513abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[35] = new RijndaelEnhanced("1610561,577,929293697,2014357" + p.data[35], p.data[35] + "348093ABCDEFGHI", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[36] = new RijndaelEnhanced("5897,55931,329825107,350423" + p.data[36], p.data[36] + "5331007abcdefgh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[37] = new RijndaelEnhanced("12517,225697,2825049349,62939" + p.data[37], p.data[37] + "9287923ABCDEFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[38] = new RijndaelEnhanced("1753,945899,1658160947,2450933" + p.data[38], p.data[38] + "57483517abcdefg", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[39] = new RijndaelEnhanced("2291909,199,456089891,2586289" + p.data[39], p.data[39] + "27811041acbdfre", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            // From here the fixed suffixes on the second argument mix letters and symbols. They
            // are still appended after p.data[i] in the same way as the entries above.
            bbArray[40] = new RijndaelEnhanced("5081,315547,1603294307,2660557" + p.data[40], p.data[40] + "90654573ASFDDSF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[41] = new RijndaelEnhanced("4973,393977,1959247621,1211537" + p.data[41], p.data[41] + "535601RTYYHGJKU", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[42] = new RijndaelEnhanced("360091,10903,3926072173,1809953" + p.data[42], p.data[42] + "47738527uyiuikj", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[43] = new RijndaelEnhanced("20441,179429,3667708189,2654879" + p.data[43], p.data[43] + "69511879qweuyjh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[44] = new RijndaelEnhanced("20411,69073,1409849003,1518379" + p.data[44], p.data[44] + "02714419AQTRYUJ", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[45] = new RijndaelEnhanced("733,738109,541033897,141803" + p.data[45], p.data[45] + "319067qwrtrtgcQ", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[46] = new RijndaelEnhanced("3019,1216147,3671547793,494093" + p.data[46], p.data[46] + "22637073werRTYh", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[47] = new RijndaelEnhanced("4289,453347,1944405283,2733947" + p.data[47], p.data[47] + "73456307wrretRT", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[48] = new RijndaelEnhanced("421,1496237,629915777,941663" + p.data[48], p.data[48] + "4247167asewrtgf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[49] = new RijndaelEnhanced("197161,8779,1730876419,217361" + p.data[49], p.data[49] + "7493161ASWEFDsd", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[50] = new RijndaelEnhanced("1110401,3499,3885293099,573977" + p.data[50], p.data[50] + "03750313asdADFE", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[51] = new RijndaelEnhanced("277,2397127,664004179,436091" + p.data[51], p.data[51] + "0380367ASDEERTN", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[52] = new RijndaelEnhanced("1871917,1801,3371322517,1627147" + p.data[52], p.data[52] + "56775483ytuiybn", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[53] = new RijndaelEnhanced("27733,141551,3925633883,829613" + p.data[53], p.data[53] + "8846377AWERFDVC", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[54] = new RijndaelEnhanced("520837,1789,931777393,1074061" + p.data[54], p.data[54] + "7709677DDFgfghD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[55] = new RijndaelEnhanced("2417,1411937,3412651729,515087" + p.data[55], p.data[55] + "10600879ASDWEsd", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[56] = new RijndaelEnhanced("23857,16477,393091789,1524547" + p.data[56], p.data[56] + "1063355sdderyyf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[57] = new RijndaelEnhanced("2253179,613,1381198727,854129" + p.data[57], p.data[57] + "03399177asdfert", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[58] = new RijndaelEnhanced("20939,83267,1743527713,1274011" + p.data[58], p.data[58] + "93821827wereett", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[59] = new RijndaelEnhanced("1029337,2239,2304685543,1593071" + p.data[59], p.data[59] + "30955855QWELKJV", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[60] = new RijndaelEnhanced("757,1312603,993640471,1550827" + p.data[60], p.data[60] + "6353351kjkjlkJK", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[61] = new RijndaelEnhanced("4943,89393,441869599,888457" + p.data[61], p.data[61] + "91072201ASWQRPV", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[62] = new RijndaelEnhanced("135173,22343,3020170339,1474079" + p.data[62], p.data[62] + "78404923qweERFf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[63] = new RijndaelEnhanced("1607,1287623,2069210161,2230597" + p.data[63], p.data[63] + "78918241qwQWEDs", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[64] = new RijndaelEnhanced("1061,2037911,2162223571,694901" + p.data[64], p.data[64] + "32210941asdweSD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[65] = new RijndaelEnhanced("27509,51473,1415970757,1990463" + p.data[65], p.data[65] + "06817167poyikhN", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[66] = new RijndaelEnhanced("9533,451901,4307972233,2252161" + p.data[66], p.data[66] + "9016241QOIEKJDS", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[67] = new RijndaelEnhanced("1856989,2143,3979527427,595303" + p.data[67], p.data[67] + "6783771FFDEEfdf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[68] = new RijndaelEnhanced("21067,77899,1641098233,258521" + p.data[68], p.data[68] + "39963159!@ereDF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[69] = new RijndaelEnhanced("399499,647,258475853,1624331" + p.data[69], p.data[69] + "1910693^&*GFSer", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[70] = new RijndaelEnhanced("230387,10169,2342805403,2434583" + p.data[70], p.data[70] + "88335623#!@!WEw", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[71] = new RijndaelEnhanced("65633,61381,4028619173,885793" + p.data[71], p.data[71] + "31805377@!#WEWX", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[72] = new RijndaelEnhanced("391021,4751,1857740771,2497633" + p.data[72], p.data[72] + "236297LKDFDdfdF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[73] = new RijndaelEnhanced("80909,42433,3433211597,149803" + p.data[73], p.data[73] + "93467907ASDF$%^", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[74] = new RijndaelEnhanced("32261,93787,3025662407,1124561" + p.data[74], p.data[74] + "144027901wer$%^", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[75] = new RijndaelEnhanced("561419,2203,1236806057,2538307" + p.data[75], p.data[75] + "60135399456tr$e", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[76] = new RijndaelEnhanced("1338581,1201,1607635781,342191" + p.data[76], p.data[76] + "1759711WERfdd44", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[77] = new RijndaelEnhanced("941,1234067,1161257047,2171593" + p.data[77], p.data[77] + "15635737werERR6", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[78] = new RijndaelEnhanced("1877177,953,1788949681,1266107" + p.data[78], p.data[78] + "6018819ERTDdsdf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[79] = new RijndaelEnhanced("4987,82261,410235607,1934657" + p.data[79], p.data[79] + "2353$%^trwASDE#", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[80] = new RijndaelEnhanced("844927,1873,1582548271,1538917" + p.data[80], p.data[80] + "42522653#$%REDF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[81] = new RijndaelEnhanced("1193,25423,30329639,611879" + p.data[81], p.data[81] + "2774359ASDE#$%T", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[82] = new RijndaelEnhanced("153269,25423,3896557787,1435417" + p.data[82], p.data[82] + "377150385ERrD#$", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[83] = new RijndaelEnhanced("337,1083749,365223413,1867039" + p.data[83], p.data[83] + "7463983$%^ytrRE", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[84] = new RijndaelEnhanced("70099,51229,3591101671,2736043" + p.data[84], p.data[84] + "24773987)(*&^6r", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[85] = new RijndaelEnhanced("13999,10337,144707663,2080357" + p.data[85], p.data[85] + "5957901ertFDD$%", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[86] = new RijndaelEnhanced("787,170627,134283449,727409" + p.data[86], p.data[86] + "9468423#$%reDFD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[87] = new RijndaelEnhanced("248089,5897,1462980833,1748459" + p.data[87], p.data[87] + "3593939wercvbnT", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[88] = new RijndaelEnhanced("94253,21023,1981480819,337427" + p.data[88], p.data[88] + "51770071TRYhfdr", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[89] = new RijndaelEnhanced("10079,318181,3206946299,2199203" + p.data[89], p.data[89] + "94067387ertRESF", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
      
            bbArray[90] = new RijndaelEnhanced("738581,229,169135049,394271" + p.data[90], p.data[90] + "0149791ERTT#$%F", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[91] = new RijndaelEnhanced("6397,268049,1714709453,1020631" + p.data[91], p.data[91] + "5065271DFREer34", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[92] = new RijndaelEnhanced("625589,6271,3923068619,997637" + p.data[92], p.data[92] + "451548553ERFDer", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[93] = new RijndaelEnhanced("226433,17209,3896685497,2699" + p.data[93], p.data[93] + "19977891ERTertf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[94] = new RijndaelEnhanced("97651,12697,1239874747,394813" + p.data[94], p.data[94] + "5325677$%^trEDG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[95] = new RijndaelEnhanced("173291,1721,298233811,816857" + p.data[95], p.data[95] + "99233erTFSwE#$@", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[96] = new RijndaelEnhanced("144311,25603,3694794533,1716389" + p.data[96], p.data[96] + "48751199$%^&trG", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[97] = new RijndaelEnhanced("23,2736533,62940259,1617433" + p.data[97], p.data[97] + "4349789erttg$%R", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[98] = new RijndaelEnhanced("2711,1468163,3980189893,781301" + p.data[98], p.data[98] + "186887081ERTfd$", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[99] = new RijndaelEnhanced("1289,93337,120311393,1877891" + p.data[99], p.data[99] + "4705195&^hfRTfd", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[100] = new RijndaelEnhanced("105653,36083,3812277199,100646" + p.data[100], p.data[100] + "00927363hgjuTYT", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[101] = new RijndaelEnhanced("2087,427883,892991821,896299" + p.data[101], p.data[101] + "61099345#$eerFD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[102] = new RijndaelEnhanced("23753,77719,1846059407,1249411" + p.data[102], p.data[102] + "12095491@#$REfd", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[103] = new RijndaelEnhanced("686971,4111,2824137781,1388669" + p.data[103], p.data[103] + "4929949%^&*UTGD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[104] = new RijndaelEnhanced("239431,6173,1478007563,632503" + p.data[104], p.data[104] + "37747027ret$$3W", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[105] = new RijndaelEnhanced("818687,2903,2376648361,2690293" + p.data[105], p.data[105] + "104929673ERR$%$", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[106] = new RijndaelEnhanced("11,233917,2573087,1005679" + p.data[106], p.data[106] + "153039ERERre^ty", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[107] = new RijndaelEnhanced("36931,114329,4222284299,132316" + p.data[107], p.data[107] + "274608609we43#4", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[108] = new RijndaelEnhanced("40361,14071,567919631,843173" + p.data[108], p.data[108] + "465831734EWer34", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            // This entry uses the same fixed first text as entry 19, but it appends p.data[109]
            // instead of p.data[19] and has a different second-argument suffix. The two routines
            // get the same arguments only when those profile values render alike and the suffixes
            // match.
            bbArray[109] = new RijndaelEnhanced("5413,358441,1940241133,47419" + p.data[109], p.data[109] + "30817659$%^trfD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[110] = new RijndaelEnhanced("492617,5443,2681314331,489869" + p.data[110], p.data[110] + "73673053wereFtt", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[111] = new RijndaelEnhanced("908861,2503,2274879083,683699" + p.data[111], p.data[111] + "9671585967YU675", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[112] = new RijndaelEnhanced("5381,199819,1075226039,21319" + p.data[112], p.data[112] + "34207419^&*uygf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[113] = new RijndaelEnhanced("1798963,163,293230969,142169" + p.data[113], p.data[113] + "1980871ryGFr#re", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[114] = new RijndaelEnhanced("1419251,983,1395123733,2098423" + p.data[114], p.data[114] + "9619987e546ythf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[115] = new RijndaelEnhanced("28297,2411,68224067,1672753" + p.data[115], p.data[115] + "78630176788&^6Y", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[116] = new RijndaelEnhanced("9817,226741,2225916397,1972079" + p.data[116], p.data[116] + "47487799#$%refe", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[117] = new RijndaelEnhanced("13003,109609,1425245827,116964" + p.data[117], p.data[117] + "6812391qwerfsaD", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[118] = new RijndaelEnhanced("115061,32803,3774345983,138866" + p.data[118], p.data[118] + "2537549e454REre", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[119] = new RijndaelEnhanced("833299,3943,3285697957,1484281" + p.data[119], p.data[119] + "537384514556TRf", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
     
            bbArray[120] = new RijndaelEnhanced("91411,33343,3047916973,1386263" + p.data[120], p.data[120] + "686557TTRFeBVNy", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[121] = new RijndaelEnhanced("146669,15131,2219248639,340819" + p.data[121], p.data[121] + "3805233967&^%$Y", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[122] = new RijndaelEnhanced("859,2492279,2140867661,2280547" + p.data[122], p.data[122] + "43457557678UYGR", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[123] = new RijndaelEnhanced("76493,41017,3137513381,2024551" + p.data[123], p.data[123] + "9888025545$#%^Y", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[124] = new RijndaelEnhanced("11,2017,22187,1172021" + p.data[124], p.data[124] + "3815ty^$%$ReRGt", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[125] = new RijndaelEnhanced("19,678541,12892279,1218433" + p.data[125], p.data[125] + "367377gthyjO*9i", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            bbArray[126] = new RijndaelEnhanced("383,1217651,466360333,2113873" + p.data[126], p.data[126] + "27919287cbnmju^", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
            // This is the last slot, index 127 = MAX - 1. If MAX changed, entries would have to be
            // added or removed to match, or the array would have empty slots or indexes out of
            // range.
            bbArray[127] = new RijndaelEnhanced("364349,1237,450699713,1185677" + p.data[127], p.data[127] + "5909693rt56TRtr", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
          
            
            // This must stay after the last constructor, so that every routine is built while the
            // assert is active. Code added after this line runs without the assert.
            CodeAccessPermission.RevertAssert();

        }
       
       
    }

 
}
