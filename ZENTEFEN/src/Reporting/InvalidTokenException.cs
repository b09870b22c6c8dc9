/*
 * Exception for a bad token; passes the name to the base and keeps a message and a flag for
 * suppressing a dialog.
 */
namespace ZENTEFEN.Reporting;

public class InvalidTokenException : EBaseException
{
	public string msg;

	public bool suppressDialog;

	public InvalidTokenException(string name, string msg, bool suppressDialog)
		: base(name)
	{
		this.msg = msg;
		this.suppressDialog = suppressDialog;
	}
}
