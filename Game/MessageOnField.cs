/*
 * Applies FontSize to the text every frame; OnMessageDisplayed invokes the MessageDisplayed
 * callback if set, then destroys this object.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MessageOnField : MonoBehaviour {
	public Action MessageDisplayed;

	public Text txt;
	public float FontSize = 30;
	
	void Start () {
		
	}
	
	void Update () {
		if(this.txt!=null)
			this.txt.fontSize = (int) this.FontSize;
	}

	[UsedImplicitly]
	public void OnMessageDisplayed()
	{
		if(this.MessageDisplayed!=null)
			this.MessageDisplayed();
		Destroy(gameObject);
	}
}
