/*
 * Holds one account head's code, name, address and IGSTTag in static fields shared process-wide.
 */
namespace Accounts
{
    public static class clsAccountHeads
    {
        public static int HeadCode = 0;
        public static string HeadName = "";
        public static string Address = "";
        public static bool IGSTTag = false;
    }
}
