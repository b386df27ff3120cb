/*
 * An attribute that takes a type argument but does not store it.
 */
using System;
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
	public MonoPInvokeCallbackAttribute(Type type)
	{
	}
}
