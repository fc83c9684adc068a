/*
 * Holds one signing medium's labels and input requirements. Property defaults supply the standard
 * field labels and status text, so descriptors set only what differs.
 */
namespace FenreNia.Utils.SignUtil
{
    public class MediaTypeInfo
    {
        public const string DefaultCloudIdFieldName = "Ід. користувача";

        public const string DefaultLoginFieldName = "Логін";
        public const string DefaultPasswordFieldName = "Пароль";

        public const string DefaultReadingCertificateStatusDescription = "Зчитування сертифікату...";
        public const string CloudReadingCertificateStatusDescription = "Зчитування сертифікату... Підтвердіть дію у додатку!";

        public string Code { get; set; }
        public string Name { get; set; }
        public int TypeIndex { get; set; }
        public bool IsFileMedia { get; set; }
        public bool IsCloud { get; set; }
        /// <summary>
        /// When false, the login label default is left in place but no login flag is raised.
        /// </summary>
        public bool HasLogin { get; set; } = false;
        public string LoginFieldName { get; set; } = DefaultLoginFieldName;
        public bool HasPassword { get; set; }
        /// <summary>
        /// Cloud descriptors override this generic user-id label with their own.
        /// </summary>
        public string CloudIdFieldName { get; set; } = DefaultCloudIdFieldName;
        public string PasswordFieldName { get; set; } = DefaultPasswordFieldName;
        public string PasswordFieldToolTip { get; set; }
        public string ReadingCertificateStatusDescription { get; set; } = DefaultReadingCertificateStatusDescription;

        /// <summary>
        /// Separate from HasPassword: a password field can be shown yet left optional, as with a
        /// PIN that may stay empty.
        /// </summary>
        public bool IsPasswordRequired { get; set; } = false;
        /// <summary>
        /// Set for the file and hardware media, which need a CA chosen before use.
        /// </summary>
        public bool IsCaRequired { get; set; } = false;
    }
}
