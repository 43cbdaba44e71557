/*
 * Holds the signed-in account, which LoginViewModel sets after a successful login.
 */
namespace Evnovik.Tool.Stores
{
	public class AccountStore
	{
		public Account Account { get; set; }
	}

	public class Account
	{
		public Account(int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int Id { get; }
		public string Name { get; }
	}
}
