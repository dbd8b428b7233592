/*
 * Swaps the hardware mouse cursor among textures assigned in the inspector, all sharing one hot
 * spot. A static instance lets other code request a cursor by enum value, but such a request is
 * ignored while the pointer is over UI. Releasing any of the three mouse buttons restores the
 * default cursor. On handheld mobile devices the component disables itself and the system cursor
 * remains.
 */
using UnityEngine;

public class MouseCursorHelper : MonoBehaviour {

	public enum MouseCursor { Default, Pan, BoxSelect, MoveUnit, OnButton, Push, OnTarget, Select, SelectMinus, SelectPlus, SelectPush, SelectPushMinus, SelectPushPlus, Waypoint, SmallGrab }

	public MouseCursorHelper.MouseCursor mouseCursor;
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened helper.
	/// </summary>
	public static MouseCursorHelper instance;
	public Vector2 hotSpot = Vector2.zero;
	
	public Texture2D defaultCursor;
	public Texture2D defaultCursor64;
	public Texture2D panCursor;
	public Texture2D boxSelectCursor;
	public Texture2D cursorMoveUnits;
	public Texture2D cursorOnButton;
	public Texture2D cursorPush;
	public Texture2D cursorOnTarget;
	public Texture2D cursorSelect;
	public Texture2D cursorSelectMinus;
	public Texture2D cursorSelectPlus;
	public Texture2D cursorSelectPush;
	public Texture2D cursorSelectPushMinus;
	public Texture2D cursorSelectPushPlus;
	public Texture2D cursorWaypoint;
	public Texture2D cursorSmallGrab;
	
	public CursorMode cursorMode;
	private bool clickOnGUIElement;

	void Awake() {
		instance = this;
	}

	void Start() {
		// Replaces any hot spot set in the inspector.
		hotSpot = new Vector2(5f, 5f);



        //If we are playing on a mobile platform, disable the script to use the default mouse cursor instead
        if (Application.isMobilePlatform && SystemInfo.deviceType == DeviceType.Handheld) {
            enabled = false;
        }
        else
        {
            Cursor.SetCursor(defaultCursor, hotSpot, cursorMode);
        }
        
        

	}

	void Update() {
		//Using mouse up to see if we should go back to the default mouse icon because the GUI may have changed it over the map pointer.
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2)) {
			ResetMouseCursor();
		}
	}
	
	void OnMouseEnter() {
		Cursor.SetCursor(defaultCursor, hotSpot, cursorMode);
	}
	
	void OnMouseExit() {
		// A null texture restores the system cursor once the pointer leaves this object's
		// collider.
		Cursor.SetCursor(null, Vector2.zero, cursorMode);
	}

	/// <summary>
	/// Clears the flag and raycasts the UI at the mouse position first, leaving the cursor
	/// unchanged if anything counted as UI was hit.
	/// </summary>
	public void SetMouseCursor(MouseCursorHelper.MouseCursor cursor) {
		clickOnGUIElement = false;
		DetectClickOnGUIElement();

		if (clickOnGUIElement) {
			return;
		}

		if (cursor == MouseCursor.Default) {
			Cursor.SetCursor(defaultCursor, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.BoxSelect) {
			Cursor.SetCursor(boxSelectCursor, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.Pan) {
			Cursor.SetCursor(panCursor, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.MoveUnit) {
			Cursor.SetCursor(cursorMoveUnits, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.OnButton) {
			Cursor.SetCursor(cursorOnButton, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.Push) {
			Cursor.SetCursor(cursorPush, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.OnTarget) {
			Cursor.SetCursor(cursorOnTarget, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.Select) {
			Cursor.SetCursor(cursorSelect, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SelectMinus) {
			Cursor.SetCursor(cursorSelectMinus, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SelectPlus) {
			Cursor.SetCursor(cursorSelectPlus, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SelectPush) {
			Cursor.SetCursor(cursorSelectPush, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SelectPushMinus) {
			Cursor.SetCursor(cursorSelectPushMinus, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SelectPushPlus) {
			Cursor.SetCursor(cursorSelectPushPlus, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.Waypoint) {
			Cursor.SetCursor(cursorWaypoint, hotSpot, cursorMode);
		}
		else if (cursor == MouseCursor.SmallGrab) {
			Cursor.SetCursor(cursorSmallGrab, hotSpot, cursorMode);
		}
	}
	
	public void ResetMouseCursor() {
		Cursor.SetCursor(defaultCursor, hotSpot, cursorMode);
	}
	
	/// <summary>
	/// Unlike SetMouseCursor, applies the button cursor without checking for UI under the pointer.
	/// </summary>
	public void CursorOnButton() {
		Cursor.SetCursor(cursorOnButton, hotSpot, cursorMode);
	}




	/// <summary>
	/// Raycasts all UI raycasters of the current EventSystem at the mouse position; any hit tagged
	/// UnitButton or on the UI layer sets the flag. An EventSystem must exist in the scene, since
	/// EventSystem.current is used directly.
	/// </summary>
	private void DetectClickOnGUIElement() {
        UnityEngine.EventSystems.PointerEventData pointerData =
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);

        pointerData.position = Input.mousePosition;

        var list = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();

        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData, list);

        for (int i = 0; i < list.Count; i++) {
			if (list[i].gameObject.tag == "UnitButton" || list[i].gameObject.layer == LayerMask.NameToLayer("UI")) {
				clickOnGUIElement = true;
			}
		}
	}
}
