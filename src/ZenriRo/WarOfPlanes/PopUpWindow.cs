/*
 * Generic popup window. Start wires the OK, cancel and text handlers for whichever controls are
 * set and, when maxShowTime is positive, schedules a timed close. OK passes the current text to
 * okButtonPress, while cancel and the timeout raise nokButtonPress. Every path ends in
 * DestroyWindow, which destroys rootObject and unhooks the handlers.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class PopUpWindow : MonoBehaviour
	{
		
		public GameObject rootObject;
		public dfButton okButton;		
		public dfButton nokButton;
		public dfLabel textLabel;
		public dfTextbox textInput;

		public float maxShowTime;
		private float _destroyTime;

        public event Action<string> okButtonPress;
        public event Action nokButtonPress;

		// Use this for initialization
		void Start () 
		{
			if ( okButton != null) {
				okButton.Click += okButtonPressed;
			}		
			if ( nokButton != null) {
				nokButton.Click += nokButtonPressed;
			}
				
			if (textInput != null) {
				textInput.TextChanged +=OnInputChanged;
			}
			// Example: maxShowTime 5 set at Time.time 12 closes the window once Time.time passes
			// 17. Zero or a negative value never closes it on a timer.
			if (maxShowTime > 0) {
				_destroyTime = Time.time + maxShowTime;
			}
			
		}
		
		// Update is called once per frame
		void Update () {
			if (maxShowTime > 0 && Time.time > _destroyTime){
				CloseWindow();
			}
		}
		
		void okButtonPressed(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// With RequireNotNullReturn(true) and no text entered yet, OK does nothing and the
			// window stays open.
			if (string.IsNullOrEmpty (_returnValue) && _notNullReturn) { // The string is null, dont close unless not null return flag is unset
				return;
			}
			if (okButtonPress != null) {
				okButtonPress (_returnValue);
			}
			DestroyWindow();
		}
		
		void nokButtonPressed(dfControl control, dfMouseEventArgs mouseEvent)
		{
            if (nokButtonPress != null)
            {
                nokButtonPress();
            }
			DestroyWindow();
		}
		
		public void SetText(string text)
		{
			if ( textLabel != null){
				textLabel.Text = text;
			}
		}
		
		/// <summary>
		/// Updated only from TextChanged, so it stays null until the user types.
		/// </summary>
		private string _returnValue;	
		private bool _notNullReturn = false;
		public void RequireNotNullReturn( bool isRequired)
		{
			_notNullReturn = isRequired;
		}
		
		public void SetTextToOkButton(string text){
			okButton.Text = text;
		}
		
		void OnInputChanged(dfControl control, string text)
		{
			_returnValue = text;
		}
		
		/// <summary>
		/// The timed close takes this path, so a timeout raises the same event as cancel.
		/// </summary>
		public void CloseWindow() {
			if (nokButtonPress != null){
				nokButtonPress();
			}
			DestroyWindow ();
		}
		
		private void DestroyWindow(){
			GameObject.Destroy( rootObject );
			if (okButton != null) {
				okButton.Click -= okButtonPressed;
			}		
			if (nokButton != null) {
				nokButton.Click -= nokButtonPressed;
			}			
			if (textInput != null) {
				textInput.TextChanged -=OnInputChanged;
			}
		}
	}	
}
