/*
 * Declares the selectable signing media as MediaTypeInfo descriptors: three cloud options, one
 * file-based option, and an array of hardware options. Each descriptor sets only the fields that
 * differ from the class defaults. Cloud entries take their TypeIndex from CloudMediaType. The file
 * entry uses 0, as does the array entry, which leaves TypeIndex at its default.
 */
namespace FenreNia.Utils.SignUtil
{
    public static class MediaTypeHelper
    {
        #region Supported Media

        /// <summary>
        /// The password is shown but not required: per the tooltip, an empty PIN means each signing
        /// is confirmed in the app instead.
        /// </summary>
        public static MediaTypeInfo VchasnoCap = new MediaTypeInfo
        {
            Code = "VchasnoCloud",
            TypeIndex = (int)CloudMediaType.VchasnoCap,
            Name = "Вчасно - хмарний підпис",
            IsCloud = true,
            CloudIdFieldName = "Ід. ключа",
            HasPassword = true,
            PasswordFieldName = "ПІН код ключа",
            PasswordFieldToolTip = "Введіть пін код від ключа, для автоматичного підписання документів без підтвердження.\n" +
                                    "Залиште пустим, для верифікації кожного підписання в застосунку.",
            ReadingCertificateStatusDescription = MediaTypeInfo.CloudReadingCertificateStatusDescription,
        };

        /// <summary>
        /// Requires a password and keeps the default certificate-reading status text.
        /// </summary>
        public static MediaTypeInfo DepositSign_KeyToken = new MediaTypeInfo
        {
            Code = "DepositSignKeyToken",
            TypeIndex = (int)CloudMediaType.DepositSign_KeyToken,
            Name = "DepositSign (Токен ключа)",
            IsCloud = true,
            CloudIdFieldName = "Токен ключа",
            PasswordFieldName = "Пароль ключа",
            HasPassword = true,
            IsPasswordRequired = true
        };

        /// <summary>
        /// Has no password field (HasPassword stays false), and its status text asks the user to
        /// confirm in the app.
        /// </summary>
        public static MediaTypeInfo DepositSign_SignServer = new MediaTypeInfo
        {
            Code = "DepositSignSignServer",
            TypeIndex = (int)CloudMediaType.DepositSign_SignServer,
            Name = "DepositSign (Підпис через додаток)",
            IsCloud = true,
            CloudIdFieldName = "Логін (Номер тел.)",
            ReadingCertificateStatusDescription = MediaTypeInfo.CloudReadingCertificateStatusDescription,
        };

        /// <summary>
        /// The only descriptor here flagged as file media; it also requires a CA and a password.
        /// </summary>
        public static MediaTypeInfo FileMedia = new MediaTypeInfo
        {
            Code = "FileMedia",
            TypeIndex = 0,
            Name = "Файл",
            IsCaRequired = true,
            IsFileMedia = true,
            HasPassword = true,
            IsPasswordRequired = true,
        };

        public static MediaTypeInfo[] SupportedEUSignMediaTypes = new MediaTypeInfo[]
        {
            new MediaTypeInfo
            {
                // Among these descriptors, only this one sets HasLogin, so only it uses the
                // default login label.
                Code = "Gryada",
                Name = "криптомод. ІІТ Гряда-301",
                IsCaRequired = true,
                HasLogin= true,
                HasPassword = true,
                IsPasswordRequired = true
            }
        };
        #endregion
    }
}
