/*
 * Plain data holders for settings: a streaming URL, flag records of three strings, a version
 * string, and one shared flag list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BELNETIA
{
    public class SolmetorStreamingLive
    {

        public string url
        {
            get;
            set;
        }
   }





    public class SettingsFlags
    {
        public string id { get; set; }
        public string flag { get; set; }
        public string falgvalue { get; set; }

    }

    
    public class AndroidVersion
    {
        public string version { get; set; }
    }


 public class availablesettings
    {
        /// <summary>
        /// Static, so every caller shares one list, which stays null until assigned.
        /// </summary>
        public static List<SettingsFlags> settingAvailable { get; set; }
        
    }
}
