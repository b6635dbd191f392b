/*
 * Checks Coding's record files and the EncDec cipher by round trips in the temp folder. A record
 * written with a key reads back as strings, and a wrong key gives null and deletes the record.
 * Strings, byte arrays and files come back unchanged through EncDec.
 */
using System.IO;
using System.Text;
using Perfect.UpdateOnline.Cryp;
using Perfect.UpdateOnline.Process;
using Xunit;

namespace UpdateOnl.Tests
{
    public class CodingTests
    {
        private readonly string folder = Path.GetTempPath().TrimEnd('/');

        [Fact]
        public void ReadFile_WithTheKeyOfWriteFile_GivesTheValuesBack()
        {
            Assert.True(Coding.WriteFile(folder, "updateonl-record", "dat", "key-1", new object[] { "1.0.1.0", 42 }));
            // A null value makes WriteFile report false, and the read below still gives the values
            // of the first write, with 42 coming back as the string "42".
            Assert.False(Coding.WriteFile(folder, "updateonl-record", "dat", "key-1", new object[] { null }));
            Assert.Equal(new object[] { "1.0.1.0", "42" }, Coding.ReadFile(folder, "updateonl-record", "dat", "key-1", 2));
            File.Delete(Path.Combine(folder, "updateonl-record.dat"));
        }

        [Fact]
        public void ReadFile_WithAnotherKey_GivesNullAndRemovesTheFile()
        {
            Assert.True(Coding.WriteFile(folder, "updateonl-wrong", "dat", "key-1", new object[] { "1.0.1.0" }));
            Assert.Null(Coding.ReadFile(folder, "updateonl-wrong", "dat", "key-2", 1));
            Assert.False(File.Exists(Path.Combine(folder, "updateonl-wrong.dat")));
            // Besides the .dat record, no .txt file of that name may be left after the failed
            // read.
            Assert.False(File.Exists(Path.Combine(folder, "updateonl-wrong.txt")));
            // Once the record is removed, reading gives null even with the right key.
            Assert.Null(Coding.ReadFile(folder, "updateonl-wrong", "dat", "key-1", 1));
        }

        [Fact]
        public void EncDec_RoundTripsStringsBytesAndFiles()
        {
            Assert.Equal("Cập nhật", EncDec.Decrypt(EncDec.Encrypt("Cập nhật", "pw"), "pw"));
            byte[] data = Encoding.UTF8.GetBytes("update");
            Assert.Equal(data, EncDec.Decrypt(EncDec.Encrypt(data, "pw"), "pw"));
            string plain = Path.GetTempFileName(), cipher = plain + ".enc", back = plain + ".out";
            File.WriteAllText(plain, "1.0.1.0");
            // Both output files start as 100 characters, longer than their results, so leftover
            // bytes would show if Encrypt or Decrypt did not replace the old content.
            File.WriteAllText(cipher, new string('x', 100));
            File.WriteAllText(back, new string('x', 100));
            EncDec.Encrypt(plain, cipher, "pw");
            EncDec.Decrypt(cipher, back, "pw");
            Assert.Equal("1.0.1.0", File.ReadAllText(back));
            File.Delete(plain);
            File.Delete(cipher);
            File.Delete(back);
        }
    }
}
