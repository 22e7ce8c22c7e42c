/*
 * One user account: name, password, permission, type, and disabled and remembered flags.
 */
namespace PellaRa.LineGene.Models
{
    public class AppUser
    {
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string Permission { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsRemembered { get; set; }
        public int UserType { get; set; }
    }
}
