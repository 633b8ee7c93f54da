/*
 * Base for counters placed on the map; XmlInclude lets XmlSerializer handle its three subtypes.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


[XmlInclude(typeof(SetupArea))]
[XmlInclude(typeof(Smoke))]
[XmlInclude(typeof(ResidualFirepower))]
public class MapCounter : Counter {
	
	public MapCounter() {
		
	}
	
	public override void IsInitialized() {
		base.IsInitialized();
	}
}
