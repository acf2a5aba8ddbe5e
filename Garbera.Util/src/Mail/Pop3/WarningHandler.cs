/*
 * Declares a void callback type that receives warning text together with a response string.
 */
namespace Garbera.Util.Mail.Pop3
{
    public delegate void WarningHandler(string WarningText, string Response);
}
