/*
 * Declares a void callback type that receives a single string of trace text.
 */
namespace Garbera.Util.Mail.Pop3
{
    public delegate void TraceHandler(string TraceText);
}
