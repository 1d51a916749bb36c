namespace Valnelix.Util
{
	/// <summary>
	/// A form or control that translates its texts; codes are written in braces, "{Text}".
	/// </summary>
	public interface ITranslate
	{
		string _T(string code);
		string _F(string code, params object[] arg);
	}
}
