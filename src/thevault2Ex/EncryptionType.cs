/*
 * Defines three named values for choosing an encryption type.
 */
namespace thevault2Ex
{
	using System.Windows.Forms;
	using Microsoft.Win32;

	public enum EncryptionType
	{
		Aes64,
		Aes128,
		Aes256
	}
}
