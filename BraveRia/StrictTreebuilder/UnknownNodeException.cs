using System;

namespace BraveRia.StrictTreebuilder
{

/**
 * \class UnknownNodeException
 * \brief exception thrown by the strict node creator indicating that a tag was
 * provided for which no base was available.
 */
public class UnknownNodeException : Exception
{
	/// <summary>
	/// Thrown when the creator returns null for a tag the schema does not know.
	/// </summary>
	public UnknownNodeException()
		: base()
	{
	}
}

} // end of namespace BraveRia.StrictTreebuilder
