/*
 * Records and reads a per-product trial expiry kept in the current user's registry, encrypted with
 * TripleDES and stored as Base64 text. StartTrial computes an expiry 29 days ahead, and
 * WriteTrialKey stores it only if no value exists yet, so calling StartTrial again cannot move the
 * date. CheckTrialStatus decrypts the value, parses the date and returns a formatted notice only
 * while 1 to 28 days remain; ResetTrial deletes the value. The subkey name, value-name prefix,
 * keys and IV are fixed strings, and the product id selects the key.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.Security.Cryptography;

namespace App.Splines
{
    internal class TrialManager
    {
        // -------------------------------------------------
        // Инициализация компонентов класса
        // -------------------------------------------------
        private int productId;           // Идентификатор продукта
        private string expiryDate = ""; // Дата окончания пробного периода
        /// <summary>
        /// One value per product: the name is a fixed prefix followed by the product id, so trials
        /// for different ids do not overwrite each other.
        /// </summary>
        private string valueName = "";   // Имя шифрованной записи в реестре
        public TrialManager(int id)   // id - идентификатор продукта
        {
            productId = id;
            valueName = bb.Messages.ah() + productId.ToString();
        }
        // ----------------------------------------
        // Запуск пробного периода
        // ----------------------------------------
        public bool StartTrial()
        {
            // Расчет даты окончания срока действия новой лицензии 
            // относительно текущей даты
            DateTime expiry = DateTime.Now.AddDays(29);   // Для 29 дней - пробный период
            // Сохранение даты окончания
            expiryDate = expiry.ToLongDateString();
            // Обновление записи в реестре
            return this.WriteTrialKey(expiryDate);
        }
        // ------------------------------------
        // Проверка лицензии в реестре
        // ------------------------------------
        public string CheckTrialStatus()   // Возвращает строку с оставшимся кол-вом дней действия лицензии 
        {
            // Every failure returns an empty string. A missing subkey leaves key null and the read
            // throws, an unknown product id throws, and bad Base64 or an unparsable date throw as
            // well; all of these are caught below.
            try
            {
                // Чтение шифрованной строки, содержащей ключ лицензии
                string text = "";
                DateTime expiry;
                int daysLeft;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(bb.Messages.aI()))
                {

                    text = (string)key.GetValue(valueName);
                    // Выбор соответствующего алгоритма шифрования
                    byte[] keyBytes;
                    // Product ids 1 to 9 each select their own key string. WriteTrialKey repeats
                    // the same table, and the two must match or stored values will not decrypt.
                    switch (productId)
                    {
                        case 1: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.I()); break;
                        case 2: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.K()); break;
                        case 3: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.M()); break;
                        case 4: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.O()); break;
                        case 5: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.Q()); break;
                        case 6: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.S()); break;
                        case 7: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.U()); break;
                        case 8: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.v()); break;
                        case 9: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.X()); break;
                        default: throw new Exception(bb.Messages.ai());
                    }
                    byte[] iv = ASCIIEncoding.ASCII.GetBytes(bb.Messages.y());
                    byte[] data = Convert.FromBase64String(text);
                    byte[] decrypted = new byte[0];
                    TripleDES des = TripleDES.Create();
                    des.IV = iv;
                    des.Key = keyBytes;
                    des.Mode = CipherMode.CBC;
                    // Cipher mode, padding and IV must match WriteTrialKey exactly for the stored
                    // Base64 text to decrypt.
                    des.Padding = PaddingMode.Zeros;
                    decrypted = des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                    // ASCII decoding turns any byte above 127 into '?', and the next step replaces
                    // every '?' with 'ä' before the date is parsed.
                    text = ASCIIEncoding.ASCII.GetString(decrypted);
                }
                // Расшифрованный ключ, содержащий дату окончания лицензии
                text = text.Replace('?','ä');
                // Определение даты окончания срока действия лицензии
                expiry = DateTime.Parse(text);
                // The stored value is a long date string with no time, so it parses as midnight,
                // and Days truncates toward zero. Example: a trial started at 15:00 expires at
                // midnight 29 days later, leaving 28 days 9 hours, so Days is 28 and a notice is
                // returned right away.
                daysLeft = expiry.Subtract(DateTime.Now).Days;
                // Only 1 to 28 remaining days produce text, formatted with the product id and day
                // count; more than 28 days and expired trials both return empty, the same as an
                // unreadable value.
                if (daysLeft > 28) return "";    // Более 28 дней
                else if (0 < daysLeft && daysLeft <= 28) return String.Format(bb.Messages.aJ(), productId, expiry.Subtract(DateTime.Now).Days);      // От 1 до 28 дней
                else if (daysLeft <= 0) return "";  // Просрочена (0 или меньше)
            }
            catch
            {
                // Неверный ключ (лицензия просрочена или ключ неверен)
            }
            return "";
        }
        // ------------------------------ --
        // Запись шифрованного ключа в реестр
        // ------------------------------ --
        private bool WriteTrialKey(string date)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(bb.Messages.aI()))
                {
                    // Writes only when the value is absent; an existing value, even an expired
                    // one, makes the call return false.
                    if ((string)key.GetValue(valueName) == null)
                    {
                        // Выбор соответствующего алгоритма шифрования
                        byte[] keyBytes;
                        switch (productId)
                        {
                            case 1: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.I()); break;
                            case 2: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.K()); break;
                            case 3: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.M()); break;
                            case 4: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.O()); break;
                            case 5: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.Q()); break;
                            case 6: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.S()); break;
                            case 7: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.U()); break;
                            case 8: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.v()); break;
                            case 9: keyBytes = ASCIIEncoding.ASCII.GetBytes(bb.Messages.X()); break;
                            default: throw new Exception(bb.Messages.aj());
                        }
                        byte[] iv = ASCIIEncoding.ASCII.GetBytes(bb.Messages.y());
                        byte[] data = ASCIIEncoding.ASCII.GetBytes(date);
                        byte[] encrypted = new byte[0];
                        TripleDES des = TripleDES.Create();
                        des.IV = iv;
                        des.Key = keyBytes;
                        des.Mode = CipherMode.CBC;
                        des.Padding = PaddingMode.Zeros;
                        encrypted = des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                        // Stored as a string value holding the Base64 of the ciphertext, which is
                        // what CheckTrialStatus reads back.
                        key.SetValue(valueName, Convert.ToBase64String(encrypted), RegistryValueKind.String);
                        return true;
                    }
                    else return false;
                }
            }
            catch (Exception)
            {
            }
            // Reached only after a swallowed exception, for example from an unknown product id.
            return false;
        }
        // ---------------------------- --
        // УДАЛЕНИЕ ИНФОРМАЦИИ
        // ---------------------------- --
        public void ResetTrial()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(bb.Messages.aI()))
                {
                    // Removing the value lets StartTrial write a fresh expiry again; if the value
                    // is missing, DeleteValue throws and the error is ignored.
                    key.DeleteValue(valueName);
                }
            }
            catch
            {
            }
        }
    }
}
