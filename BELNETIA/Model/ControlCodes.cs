/*
 * Static values shared across the app's pages: Subscribe reads the logo and header text and sets
 * waitingForApproval after a successful send.
 */
namespace BELNETIA.Model
{
    public static class ControlCodes
    {
        public static bool waitingForApproval { get; set; }
        public static string loginHeaderText { get; set; }
        public static bool IsSubscirbeAvail { get; set; }
        public static string SubscribeSuccessMesage { get; set; }
        public static string LogoUrl { get; set; }
    }
}
