/*
 * Holds the level's four border coordinates. Awake overwrites each coordinate with the matching
 * position of its border Transform, if one is assigned.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class LevelBordersOld : MonoBehaviour 
	{
		public Transform LeftBorderObject;
		public Transform RightBorderObject;
		public Transform TopBorderObject;
		public Transform BottomBorderObject;

		public float horizontalBorderLeft = -10.0f;
		public float horizontalBorderRight = 10.0f;
		public float verticalBorderTop = 60.0f;
		public float verticalBorderBottom = 0.0f;
		
		public float cameraHorizontalOffset = 10;
		
		public float cameraVerticalOffset = 10;
		
		void Awake()
		{
			// Each border is checked on its own, so an unassigned Transform keeps its inspector
			// float value.
			if (LeftBorderObject != null) horizontalBorderLeft = LeftBorderObject.position.x;
			if (RightBorderObject != null) horizontalBorderRight = RightBorderObject.position.x;
			if (TopBorderObject != null) verticalBorderTop = TopBorderObject.position.y;
			if (BottomBorderObject != null) verticalBorderBottom = BottomBorderObject.position.y;
		}
		
	}
}
