/*
 * Keeps a registry of views and routes named calls to them by reflection. Adding a view indexes
 * each of its public method names to a dispatcher, so Display invokes that method on every view
 * that defines it. The map view and scenario description dialog are built through game, registered
 * here, and unregistered before game destroys them. Log bypasses the index and calls every view
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Reflection;

public class ViewManager {
	public Game game;

	public GameObject closeCombatInspector;
	public GameObject fileInspector;

	public GameObject createMatch;
	public GameObject webService;

	public GameObject mapToolBar;

	public SpriteManager spriteManager;

	public AspectRatioFitter aspectRatioFitter;
	public Camera mapCamera;
	public Camera uiCamera;

	private List<View> views = new List<View>();
	/// <summary>
	/// Maps a method name to one dispatcher per matching public method of each registered view, so
	/// an overloaded name adds one entry per overload.
	/// </summary>
	private Dictionary<string, List<ViewDispatcher>> methods = new Dictionary<string, List<ViewDispatcher>>();

	private MapView mapView2D = null;
	private ScenarioDescriptionDialogView scenarioDescriptionDialogView = null;

	public ViewManager(Game g) {
		game = g;

		uiCamera = GameObject.Find("/UICamera").GetComponent<Camera>();

		spriteManager = new SpriteManager(game);

		aspectRatioFitter = GameObject.Find("Canvas/Layout").GetComponent<AspectRatioFitter>();
		// Floats avoid integer division; 1920 by 1080 gives about 1.78 instead of 1.
		aspectRatioFitter.aspectRatio = (float)Screen.width/(float)Screen.height;
	}

	public void AddView(View v) {
		v.Initialize(this);
		views.Add(v);
		// GetMethods also returns inherited public methods, so names such as Log and ToString are
		// indexed too.
		MethodInfo[] ms = v.GetType().GetMethods();
		foreach (MethodInfo mI in ms) {
			List<ViewDispatcher> vds;
			if (methods.ContainsKey(mI.Name)) {
				vds = methods[mI.Name];
			}
			else {
				vds = new List<ViewDispatcher>();
				methods.Add(mI.Name, vds);
			}
			vds.Add(new ViewDispatcher(v, mI));
		}
	}

	public void RemoveView(View v) {
		views.Remove(v);
		MethodInfo[] ms = v.GetType().GetMethods();
		foreach (MethodInfo mI in ms) {
			if (methods.ContainsKey(mI.Name)) {
				List<ViewDispatcher> vds = methods[mI.Name];
				// A filtered list replaces the old one; a name whose views are all gone keeps an
				// empty list, so Display then calls nothing and logs nothing.
				List<ViewDispatcher> toKeep = new List<ViewDispatcher>();
				foreach (ViewDispatcher vd in vds) {
					if (vd.GetViewInterface() != v) {
						toKeep.Add(vd);
					}
				}
				methods[mI.Name] = toKeep;
			}
		}
	}

	public void Log(string output) {
		foreach (View view in views) {
			view.Log(output);
		}
	}

	public void Log(string output, int logType) {
		foreach (View view in views) {
			view.Log(output, logType);
		}
	}
		
	public void Display(string method, params object[] paras){
		try
		{
			List<ViewDispatcher> mIs = methods[method];
			foreach (ViewDispatcher vd in mIs) {
				vd.Call(paras);
			}
		}
		catch(KeyNotFoundException e)
		{
			Debug.Log("View method "+method+" not defined by any view "+e);
		}
	}

	public MapView CreateMapView() {
		mapView2D = game.CreateMapView();
		AddView(mapView2D);
		mapCamera = mapView2D.mapCamera;
		// mapToolBar must be assigned before this call.
		mapToolBar.SetActive(true);
		// A lone null for params makes paras itself null, not an array holding null.
		Display("ShowMapToolBar", null);
		return mapView2D;
	}

	public void DestroyMapView() {
		if (mapView2D != null) {
			RemoveView(mapView2D);
			game.DestroyMapView(mapView2D);
		}
		mapToolBar.SetActive(false);
	}

	public void CreateScenarioDescriptionDialog() {
		if (game.ww2t.ww2tmode == WW2TMode.Scenario || game.ww2t.ww2tmode == WW2TMode.ScenarioEditor) {
			// Clearing any previous dialog first keeps at most one registered.
			DestroyScenarioDescriptionDialog();
			GameObject scenarioDescriptionDialog = game.CreateScenarioDescriptionDialog();
			scenarioDescriptionDialogView = scenarioDescriptionDialog.GetComponent<ScenarioDescriptionDialogView>();
			ScenarioDescriptionDialogInput scenarioDescriptionDialogInput = scenarioDescriptionDialog.GetComponent<ScenarioDescriptionDialogInput>();
			scenarioDescriptionDialogView.SetInput(scenarioDescriptionDialogInput);
			scenarioDescriptionDialogInput.SetView(scenarioDescriptionDialogView);
			AddView(scenarioDescriptionDialogView);
			game.iM.AddInput(scenarioDescriptionDialogInput);
			object[] paras = {game.ww2t.scenario.description, game.ww2t.scenario.descriptionVictoryConditions};
			Display("EnableScenarioDescriptionDialogView", paras);
		}
	}

	public void DestroyScenarioDescriptionDialog() {
		if (scenarioDescriptionDialogView != null) {
			RemoveView(scenarioDescriptionDialogView);
			game.DestroyScenarioDescriptionDialog(scenarioDescriptionDialogView);
			// Resetting lets a later create or destroy skip the removal.
			scenarioDescriptionDialogView = null;
		}
	}
}
