/*
 * Keeps login state shared across the whole process: OldPwd stores whatever it is given and
 * decrypts it on every read, so assigned values should be in the form Decrypt expects.
 */
using Extensions;

namespace MyDashBoardNS
{
    public class UserInfo
    {
        public static bool IsUserAuthenticated { get; set; }
        static string _pwd;

        /// <summary>
        /// This function will decrypt the password.
        /// </summary>
        public static string OldPwd
        {
            get
            {
                return CommonExtensionMethods.Decrypt(_pwd);
            }
            set
            {
                _pwd = value;
            }
        }
    }

}
