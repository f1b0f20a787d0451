using DorsaLor.Model;

namespace DorsaLor.Util
{
    public enum PAction
    {
        ReaderConfig
    }

    /// <summary>
    /// A base action is allowed once the user has signed in.
    /// </summary>
    public class PermissionUtil
    {
        public static bool HasBaseActionPermission(PAction action)
        {
            return Globe.IsLoginSuccess;
        }
    }
}
