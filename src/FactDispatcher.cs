/*
 * Pairs a Fact object with a reflected method so that the method can be invoked on it and its
 * result read as a boolean.
 */
using System.Reflection;

public class FactDispatcher
{
	private Fact factInterface;
	private MethodInfo methodInfo;

	public FactDispatcher (Fact fI, MethodInfo mI)
	{
		this.factInterface = fI;
		this.methodInfo = mI;
	}
	
	public Fact GetFactInterface()
	{
		return this.factInterface;
	}
	
	public MethodInfo GetMethodInfo()
	{
		return this.methodInfo;
	}
	
	public bool Call (object[] paras)
	{
		object retObj = this.methodInfo.Invoke (this.factInterface, paras);
		// A null return, as from a void method, counts as true. Any other value is cast to bool.
		if (retObj == null)
		  return true;
		else
		  return (bool) retObj;
	}
}
