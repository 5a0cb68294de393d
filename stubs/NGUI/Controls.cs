// Stand-in for the NGUI plug-in: the controls (UIButton, UIButtonMessage, UICheckbox, UIInput) that tie
// scene widgets to the game through messages.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public Color disabledColor = Color.grey;
	Color? mDefault;
	bool mEnabled = true;

	// Until set, the colour the widget had when first needed.
	public Color defaultColor
	{
		get { if (mDefault == null) { UIWidget w = Widget(); mDefault = w != null ? w.color : Color.white; } return mDefault.Value; }
		set { mDefault = value; }
	}

	// A disabled button gets no events (see UICamera.Notify).
	public bool isEnabled { get { return mEnabled; } set { mEnabled = value; UpdateColor(value, true); } }

	// Tints the button's widget at once (nothing animates here, so immediate is always true).
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		Color normal = defaultColor;
		UIWidget w = Widget();
		if (w != null) w.color = shouldBeEnabled ? normal : disabledColor;
	}

	// The widget on this object, else the first one below it.
	UIWidget Widget()
	{
		UIWidget[] all = GetComponentsInChildren<UIWidget>(true);
		return all.Length > 0 ? all[0] : null;
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnPress, OnRelease }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick()
	{
		if (trigger == Trigger.OnClick) Send();
	}

	void OnPress(bool isPressed)
	{
		if (trigger == (isPressed ? Trigger.OnPress : Trigger.OnRelease)) Send();
	}

	void Send()
	{
		if (enabled && !string.IsNullOrEmpty(functionName))
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool startsChecked;
	public GameObject radioButtonRoot;
	public bool optionCanBeNone;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	bool mChecked;

	// Every change, by click or by code, sends functionName(isChecked) to eventReceiver; checking one of
	// a radio group unchecks the others under radioButtonRoot.
	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (value == mChecked) return;
			if (value && radioButtonRoot != null)
				foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
					if (other != this && other.radioButtonRoot == radioButtonRoot) other.isChecked = false;
			mChecked = value;
			if (eventReceiver != null) eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Start() { if (startsChecked) isChecked = true; }

	// A checked radio option stays checked unless optionCanBeNone.
	void OnClick()
	{
		if (enabled && (!mChecked || radioButtonRoot == null || optionCanBeNone)) isChecked = !mChecked;
	}
}

public class UIInput : MonoBehaviour
{
	// The focused input, or null.
	public static UIInput selection;
	public string defaultText = "";
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	string mText = "";
	string mShown = "";
	UILabel mLabel;

	// A new text shows at once, on a disabled input too.
	public string text { get { return mText; } set { mText = value; UpdateLabel(); } }

	// A disabled input cannot take the focus.
	public bool selected
	{
		get { return selection == this; }
		set { if (value && enabled) selection = this; else if (!value && selection == this) selection = null; }
	}

	public void Submit()
	{
		if (enabled && eventReceiver != null) eventReceiver.SendMessage(functionName, text, SendMessageOptions.DontRequireReceiver);
		selected = false;
	}

	void OnDisable() { selected = false; }

	void LateUpdate() { UpdateLabel(); }

	// The label below shows the text, or defaultText while the text is empty and unfocused. It is
	// written only when that changes, so a text the game gave the label itself stays until then.
	void UpdateLabel()
	{
		if (mLabel == null) { UILabel[] all = GetComponentsInChildren<UILabel>(true); if (all.Length == 0) return; mLabel = all[0]; }
		string shown = string.IsNullOrEmpty(mText) && !selected ? defaultText : mText;
		if (shown != mShown) mLabel.text = mShown = shown;
	}
}
