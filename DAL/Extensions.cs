using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Extensions
{
    public static class CommonExtensionMethods
    {
        private static readonly byte[] CryptoKey = Encoding.UTF8.GetBytes("MyDashboard#Smart.Library@Key-32");

        public static bool IsNotNullAndEmpty(this object value)
        {
            return value != null && value != DBNull.Value && value.ToString() != "";
        }

        public static string ToStringFromObject(this object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public static string ToSQLString(this string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        public static DateTime ToDateTime(this object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            return DateTime.TryParse(value.ToStringFromObject(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }

        public static int ToInt(this object value)
        {
            try
            {
                return value.IsNotNullAndEmpty() ? Convert.ToInt32(value, CultureInfo.CurrentCulture) : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool ToBool(this object value)
        {
            if (!value.IsNotNullAndEmpty())
            {
                return false;
            }
            bool result;
            if (bool.TryParse(value.ToString(), out result))
            {
                return result;
            }
            return value.ToInt() != 0;
        }

        public static bool IsInArray(this object value, params string[] values)
        {
            return values != null && values.Contains(value == null ? null : value.ToString());
        }

        public static string Encrypt(this string value)
        {
            if (value == null)
            {
                return null;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = CryptoKey;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(value);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }

        public static string Decrypt(this string value)
        {
            try
            {
                byte[] data = Convert.FromBase64String(value);
                if (data.Length < 32 || data.Length % 16 != 0)
                {
                    return value;
                }
                using (Aes aes = Aes.Create())
                {
                    aes.Key = CryptoKey;
                    aes.IV = data.Take(16).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        return new UTF8Encoding(false, true).GetString(plain);
                    }
                }
            }
            catch (Exception)
            {
                return value;
            }
        }
    }

    public static class Logger
    {
        private static readonly object LogLock = new object();

        public static void Log(string msg)
        {
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyDashboard.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Log(Exception ex)
        {
            Log(ex == null ? "" : ex.ToString());
        }
    }

    public static class Declarations
    {
        public const string DateFormat = "dd-MMM-yyyy";
    }
}
