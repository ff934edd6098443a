/*
 * Implements IUserOperationFactory with all three Create overloads returning null, whatever the
 * caller passes.
 */
using NorteNor.Interop;
namespace NorteNor.OBVIZA.PasswordManager
{
	public class FakeUserOperationFactory : IUserOperationFactory
	{
		public IUserOperation Create(IUserName userName)
		{
			return null;
		}
		public IUserOperation Create(uint userOperationHandle)
		{
			return null;
		}
		public IUserOperation Create(IUserOperation userOperation)
		{
			return null;
		}
	}
}
