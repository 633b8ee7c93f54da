/*
 * Parses one command from a string array that has already been split into parts. Parts 0 to 2 give
 * the index, actor and action. Optional parts 3 to 5 give three flags. Any parts from 6 on become
 * the method parameters, kept both as an array and as one joined string.
 */
using System;
using UnityEngine;


public class Command : AbstractFact {
	public int index;
	public string actor;
	public string action;
	public string methodParameters;
	public bool isLogged;
	public bool doSendOverNetwork;
	public bool isShownInLog;
	public bool hasParsingError;
	/// <summary>
	/// Keeps a reference to the caller's array; it is not copied.
	/// </summary>
	string[] parameters;
	public string[] methodParametersOnly;
	
	
	public Command(string[] parameters_) {
		methodParameters = string.Empty;
		try {
			hasParsingError = false;
			parameters = parameters_;
			// With fewer than three parts, or an index that is not an integer, this block throws
			// and control goes to the catch.
			index = int.Parse(parameters[0].Trim());
			actor = parameters[1].Trim();
			action = parameters[2].Trim();
			if (parameters.Length > 3) {
				// A flag is true only when the trimmed text is exactly "True", so "true" or "1"
				// give false. Flags for parts that are absent stay false.
				isLogged = parameters[3].Trim() == "True" ? true : false;
				if (parameters.Length > 4) {
					doSendOverNetwork = parameters[4].Trim() == "True" ? true : false;
					if (parameters.Length > 5) {
						isShownInLog = parameters[5].Trim() == "True" ? true : false;
						if (parameters.Length > 6) {
							// For example, 8 parts give an array of 2 and the string "a b " with a
							// trailing space. The parts are not trimmed. With 6 or fewer parts the
							// array stays null and the string stays empty.
							methodParametersOnly = new string[parameters.Length - 6];
							for (int i = 6; i < parameters.Length; i++) {
								methodParametersOnly[i - 6] = parameters[i];
								methodParameters = methodParameters + parameters[i] + " ";
							}
						}
					}
				}
			}
		}
		catch (Exception e) {
			// Fields assigned before the failure keep their values, so callers must check
			// hasParsingError before using any of them.
			hasParsingError = true;
			Game.DefNull(e);
			Debug.Log("Could not parse command");
		}
	}
}
