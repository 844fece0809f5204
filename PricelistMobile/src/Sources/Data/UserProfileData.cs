/*
 * Stores a user profile as one SQLite row keyed by sUserName, so a second insert with the same
 * user name breaks the primary-key rule.
 */
using SQLite;

namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// User profile data.
    /// IS APPLICATION SPECIFIC
    /// </summary>
    public class UserProfileData
    {
        [PrimaryKey]
	    public string sUserName { get; set; }
        public string sFirstName { get; set; }
        public string sLastName { get; set; }
        public string sMail { get; set; }
        public string sLanguageCode { get; set; }
        public UserProfileData()
        {
            

        }
    }
}
