/*
 * Stores and loads an array of values as a file encrypted in two layers. On write, each value's
 * ToString() is encrypted with MyEncryption and written as a BinaryWriter string into a temporary
 * .txt file. CryptoHelper then encrypts that whole file into name.ext, and the temporary file is
 * deleted. ReadFile reverses this by decrypting into the temporary .txt, reading back the
 * requested number of strings and deleting the .txt. Both methods report failure through their
 * return value instead of throwing.
 */
using System;
using System.IO;
using Perfect.Service;
using Perfect.Utils;
using Perfect.Utils.Security2;

namespace Perfect.UpdateOnline.Cryp
{
    class Coding
    {
        /// <summary>
        /// ghi file se dc coding
        /// </summary>
        public static bool WriteFile(string filePath, string fileName, string ext, string key, object[] inObject)
        {
            // Any exception from writing, encrypting or deleting makes the method return false; if
            // it fails after the .txt exists, that file is not removed here.
            try
            {
                FileStream fs = File.Create(filePath + "\\" + fileName + ".txt"); //tao file nghiem
                BinaryWriter bw = new BinaryWriter(fs);

                try
                {
                    for (int i = 0; i < inObject.Length; i++)
                    {
                        // Each value becomes a length-prefixed string, so ReadFile can read the
                        // values back one at a time in the same order. A null item throws, and the
                        // method returns false.
                        bw.Write(MyEncryption.Encrypt(inObject[i].ToString(), key, true));
                    }
                }
                finally
                {
                    bw.Close();
                    fs.Close();
                }

                // Removes an existing target before CryptoHelper writes the new one.
                if (File.Exists(filePath + "\\" + fileName + "." + ext))
                    File.Delete(filePath + "\\" + fileName + "." + ext);

                CryptoProgressCallBack ProgressCallBackEncrypt = new CryptoProgressCallBack(Coding.ProgressCallBackEncrypt);
                CryptoHelper.EncryptFile(filePath + "\\" + fileName + ".txt", filePath + "\\" + fileName + "." + ext, key, ProgressCallBackEncrypt);  //coding                
                File.Delete(filePath + "\\" + fileName + ".txt"); //xoa file nghiem
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// doc file se decoding
        /// </summary>
        public static object[] ReadFile(string filePath, string fileName, string ext, string key, int objectLenght)
        {
            // The caller must pass the count that was written; asking for more makes ReadString
            // hit the end of the stream and fall into the catch.
            object[] objOut = new object[objectLenght];

            //kieemr tra file phai ton tai
            FileInfo info = new FileInfo(filePath + "\\" + fileName + "." + ext);

            // A missing file returns null without any decryption.
            if (!info.Exists)
                return null;
            else
            {
                FileStream fs = null;
                try
                {
                    CryptoProgressCallBack ProgressCallBackEncrypt = new CryptoProgressCallBack(Coding.ProgressCallBackEncrypt);
                    CryptoHelper.DecryptFile(filePath + "\\" + fileName + "." + ext, filePath + "\\" + fileName + ".txt", key, ProgressCallBackEncrypt);  //decoding

                    fs = File.OpenRead(filePath + "\\" + fileName + ".txt");
                    BinaryReader br = new BinaryReader(fs);

                    for (int i = 0; i < objectLenght; i++)
                    {
                        objOut[i] = MyEncryption.Decrypt(br.ReadString(), key, true);
                    }
                    br.Close();
                    fs.Close();
                    File.Delete(filePath + "\\" + fileName + ".txt");
                }
                catch (Exception)
                {
                    // On any failure both the temporary .txt and the encrypted source are deleted
                    // and null is returned, so a damaged or wrongly keyed file is not read again.
                    if (fs != null) fs.Close();
                    File.Delete(filePath + "\\" + fileName + ".txt");
                    info.Delete();
                    return null;
                }
                return objOut;
            }

        }

        /// <summary>
        /// Does nothing; CryptoHelper takes a progress delegate, but no progress is shown.
        /// </summary>
        private static void ProgressCallBackEncrypt(int min, int max, int value)
        {
        }
    }
}
