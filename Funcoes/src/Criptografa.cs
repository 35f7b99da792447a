/*
 * Encrypts and decrypts whole files with DES, using the ASCII bytes of the class constant as both
 * key and IV. ArqConfig pairs the two file methods to read and rewrite its settings file.
 * GerarSenha is independent: it returns a newly generated random DES key and does not change the
 * constant.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Funcoes;
using AcessoDados;

namespace Funcoes
{
    public class Criptografa
    {
        /// <summary>
        /// DES needs an 8-byte key and IV. Changing this constant makes files encrypted with the
        /// old value impossible to decrypt.
        /// </summary>
        public const string sChaveSecreta = "d????YTi";

        public static string GerarSenha()
        {
            DESCryptoServiceProvider sc = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();
            // A DES key is 8 bytes, so the Base64 text is 12 characters long.
            return Convert.ToBase64String(sc.Key);
        }

        public static void CriptografarArquivo(string sInputFilename, string sOutputFilename)
        {
            try
            {
                FileStream fsInput = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);

                // The old output is removed before FileMode.Create opens a new file.
                File.Delete(sOutputFilename);
                FileStream fsEncrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);

                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                DES.Key = ASCIIEncoding.ASCII.GetBytes(sChaveSecreta);
                DES.IV = ASCIIEncoding.ASCII.GetBytes(sChaveSecreta);

                ICryptoTransform desencrypt = DES.CreateEncryptor();
                CryptoStream cryptostream = new CryptoStream(fsEncrypted, desencrypt, CryptoStreamMode.Write);

                // The whole input is loaded into one buffer sized to the file length.
                byte[] bytearrayinput = new byte[fsInput.Length];
                fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
                cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);
                // Closing the CryptoStream writes the final padded block. The output length rounds
                // up to the next multiple of 8: 20 bytes become 24, and 16 bytes also become 24.
                cryptostream.Close();

                fsInput.Close();
                fsEncrypted.Close();
            }
            catch
            {
                // Rethrown so that the caller, such as ArqConfig.Empresa, decides what to do with
                // the failure.
                throw;
            }
        }

        public static void DescriptografarArquivo(string sInputFilename, string sOutputFilename)
        {
            try
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                //A chave secreta precisa ter exatamente 8 digitos
                DES.Key = ASCIIEncoding.ASCII.GetBytes(sChaveSecreta);
                DES.IV = ASCIIEncoding.ASCII.GetBytes(sChaveSecreta);

                FileStream fsread = new FileStream(sInputFilename,
                FileMode.Open, FileAccess.Read);
                ICryptoTransform desdecrypt = DES.CreateDecryptor();
                CryptoStream cryptostreamDecr = new CryptoStream(fsread,
                desdecrypt, CryptoStreamMode.Read);


                FileStream fsDecrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);

                // CopyTo decrypts while reading and strips the padding at the end. A wrong key
                // usually surfaces here as a CryptographicException, which is rethrown.
                cryptostreamDecr.CopyTo(fsDecrypted);
                fsDecrypted.Flush();
                fsDecrypted.Close();

                fsread.Close();
            }
            catch
            {
                throw;
            }
        }
    }   
}
