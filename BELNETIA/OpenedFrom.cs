/*
 * Shares one static string across the app, which stays null until it is first set.
 */
using System.Net.Security;
using Rg.Plugins.Popup.Extensions;


namespace BELNETIA
{
    public class OpenedFrom 
    {
        public static string openedfrompage
        {
            get;
            set;
        }

    }
}
