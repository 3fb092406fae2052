/*
 * Declares four interfaces with no members: one public and three internal.
 */
namespace TheTribez_WinStoreUtils.NormerixFacebook
{
	public interface INormerixFacebookBaseClass
	{
	}

	internal interface INormerixPicUrlClass
	{
	}

	internal interface INormerixUserInfoClass
	{
	}

	internal interface ITokenInfoClass
	{
	}
}
