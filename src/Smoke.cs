/*
 * A map counter for smoke with a height and a strength; it refreshes its view as soon as it is
 * initialized.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


[XmlInclude(typeof(SmokeGrenade))]
public class Smoke : MapCounter {
	public float height;
	public float strength;
	
	
	public Smoke() {
		
	}
	
	
	public Smoke(int locationID_) {
		locationID = locationID_;
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		Refresh();
	}
	
	
	public override void Remove() {
		base.Remove();
	}
}
