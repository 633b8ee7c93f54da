/*
 * Base class for game events that can be saved as XML. The XmlInclude list lets the serializer
 * write and read these subclasses through a WW2TEvent reference. Each event holds a blocking flag
 * and the previous actor. Display, Block and Free are empty hooks that subclasses override.
 */
using System.Xml.Serialization;


[XmlInclude(typeof(WW2TSniperCheckEvent))]
[XmlInclude(typeof(WW2TInspectScenarioOBEvent))]
[XmlInclude(typeof(WW2TResidualFirepowerEvent))]
[XmlInclude(typeof(WW2TSearchCasualtyEvent))]
[XmlInclude(typeof(WW2TSearchEvent))]
[XmlInclude(typeof(WW2TMFExpenditureInMovementPhaseEvent))]
[XmlInclude(typeof(WW2TSniperEvent))]
[XmlInclude(typeof(WW2TSetupSniperEvent))]
[XmlInclude(typeof(WW2TSetupUnitsEvent))]
[XmlInclude(typeof(WW2TFieldPromotionEvent)), XmlInclude(typeof(WW2TAbandonSWEvent)), XmlInclude(typeof(WW2TLLTCEvent)), XmlInclude(typeof(WW2TLLMCEvent))]
[XmlInclude(typeof(WW2TRevealUnitEvent)), XmlInclude(typeof(WW2TRoutEvent)), XmlInclude(typeof(WW2TSetSWCoveredArcEvent))]
public class WW2TEvent : AbstractFact {
	public static bool BLOCKING = true;
	public static bool NON_BLOCKING = false;
	public bool isBlocking;
	public string previousActor;
	/// <summary>
	/// Not saved, so after loading it takes the default of false.
	/// </summary>
	[XmlIgnore] public bool hasBeenDisplayed;
	
	
	public WW2TEvent() {
		
	}
	
	
	public WW2TEvent(bool isBlocking_, string previousActor_) {
		isBlocking = isBlocking_;
		previousActor = previousActor_;
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
	}
	
	
	public virtual void Display() {
	}
	
	
	public virtual void Block() {
		
	}
	
	
	public virtual void Free() {
		
	}
}
