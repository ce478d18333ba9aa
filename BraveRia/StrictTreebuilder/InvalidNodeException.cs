using System;

namespace BraveRia.StrictTreebuilder
{

/**
 * \class InvalidNodeException
 * \brief exception thrown by the StrictTreebuilder indicating that the
 * Node being inserted is not allowed in this position, or that its
 * attributes could not be applied.
 */

public class InvalidNodeException : Exception
{
	/// <summary>
	/// Carries no message; the failure is located by the element being started or ended when it is
	/// thrown.
	/// </summary>
	public InvalidNodeException()
		: base()
	{
	}
}

} // end of namespace BraveRia.StrictTreebuilder
