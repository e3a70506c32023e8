/*
 * Declares a generic delegate that takes one T and returns nothing.
 */
namespace Chronos
{
	public delegate void BackwardFunc<T> (T transfer);
}
