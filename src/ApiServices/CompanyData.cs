/*
 * Holds one integer organization type; no range is enforced here.
 */
namespace Evnovik.Tool.ApiServices
{
	public class CompanyData
	{
		public int OrganizationType { get; set; }
	}	
}
