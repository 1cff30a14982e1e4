using UnityEngine;
using System.Collections.Generic;

namespace Dalvinix.InspectorNavigator
{
	/// <summary>
	/// Serialized back and forward history for editor selection navigation.
	/// </summary>
	public class InspectorBreadcrumbs : MonoBehaviour
	{
		public List<ObjectReference> Back = new List<ObjectReference>();
		public List<ObjectReference> Forward = new List<ObjectReference>();
		public bool Locked;
		/// <summary>
		/// Camera fields are stored alongside the object so the scene view can be restored when
		/// navigating back to it.
		/// </summary>
		public ObjectReference CurrentSelection; // ObjectReference to store the current selection data
	}
	
	// Data Structure for back & forth functionality
	[System.Serializable]
	public class ObjectReference 
	{
		[SerializeField]
		public UnityEngine.Object OReference; 

		[SerializeField]
		public Vector3 CPosition; // position for camera object

		[SerializeField]
		public Quaternion CRotation; // rotation for camera object

		[SerializeField]
		public float CSize; // size for camera object

		[SerializeField]
		public bool COrtho; // ortho setting for camera object
	}
}
