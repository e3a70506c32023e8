/*
 * Declares a generic delegate that takes no arguments and returns a T.
 */
namespace Chronos
{
	public delegate T ForwardFunc<T> ();
}
