/*
 * Small file and data helpers: read a whole file into bytes, format a byte count with a unit, hash
 * a file with SHA-256, and undo machine-scoped ProtectedData encryption of a Base64 string. Read
 * and decrypt failures are caught and become null or an empty string, while hashing lets its
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrisaZa
{
    public static class UtilDiversos
    {
        // Lê o arquivo inteiro para o envio da atualização.
        public static byte[] ConvertFileToByte(string fileName, string filePathFull)
        {
            // fileName is used only in the messages; the bytes come from filePathFull, and on any
            // failure the caller gets null, so it must check for it.
            try
            {
                return File.ReadAllBytes(filePathFull);
            }
            catch (Exception e)
            {
                Console.WriteLine("UtilDiversos ConvertFileToByte Erro: " + fileName + " - " + e.Message);
                ServiceGlobal.listaErrosServiceGlobal.Add("UtilDiversos ConvertFileToByte Error: " + fileName + " - " + e.StackTrace);
                return null;
            }
        }

        // 1536 -> "1,5 KB" (cultura atual).
        public static string FormataTamanhoArquivo(long bytes)
        {
            string[] unidades = { "B", "KB", "MB", "GB", "TB" };
            double tamanho = bytes;
            int unidade = 0;
            // Divides by 1024 while at least 1024 remains, stopping at TB: 1536 gives 1.5 with KB,
            // and 2048 TB stays "2048 TB" because there is no larger unit; zero and negative
            // counts stay in B.
            while (tamanho >= 1024 && unidade < unidades.Length - 1)
            {
                tamanho /= 1024;
                unidade++;
            }
            return tamanho.ToString("0.##") + " " + unidades[unidade];
        }

        // SHA-256 do arquivo em hexadecimal minúsculo.
        public static string CalculateSHA256(string filePath)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                // No try here: a missing or unreadable file throws to the caller.
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        // Desfaz o senhaCrypt gravado no registro: Base64 de ProtectedData (escopo da máquina).
        public static string DecryptOne(string textoCrypt)
        {
            // Null and empty input come back unchanged; bad Base64 or a failed unprotect gives an
            // empty string instead of an exception.
            if (string.IsNullOrEmpty(textoCrypt)) return textoCrypt;
            try
            {
                byte[] dados = ProtectedData.Unprotect(Convert.FromBase64String(textoCrypt), null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(dados);
            }
            catch (Exception e)
            {
                Console.WriteLine("UtilDiversos DecryptOne Erro: " + e.Message);
                return string.Empty;
            }
        }
    }
}
