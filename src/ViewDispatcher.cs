/*
 * Pairs a view object with one of its methods found by reflection, so Call can invoke that method
 * on that view with given arguments.
 */
using System.Reflection;
using UnityEngine;

public class ViewDispatcher {
	private View viewInterface;
	private MethodInfo methodInfo;

	public ViewDispatcher(View vI, MethodInfo mI) {
		viewInterface = vI;
		methodInfo = mI;
	}

	public View GetViewInterface() {
		return viewInterface;
	}

	public MethodInfo GetMethodInfo() {
		return methodInfo;
	}

	public void Call(object[] paras) {
		methodInfo.Invoke(viewInterface, paras);
	}
}
