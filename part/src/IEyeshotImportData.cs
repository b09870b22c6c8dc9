// The product's import form, as Module1 sees it: it only passes it on to the AddX functions.
namespace fivCSharp.fivEyeshot
{
	/// <summary>
	/// Has no members; the AddX functions take it but never read it.
	/// </summary>
	public interface IEyeshotImportData
	{
	}
}
