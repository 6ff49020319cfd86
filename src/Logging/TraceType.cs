/*
 * Enumerates the kinds of trace entry, numbered in steps of ten.
 */
namespace CYBEZA.Logging
{
    public enum TraceType
    {
       NONE = 0,
	   ENTER = 10,
	   EXIT = 20,
	   NOTE = 30,
       THROW = 40,
       CATCH = 50
    }
}
