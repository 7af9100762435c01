using UnityEngine;
using System.Collections.Generic;

public class RaceObject {

	/// <summary>
	/// One junction of the road network. index is its place in RaceManager.Races, set by
	/// RoadManager.
	/// </summary>
	public class Race : MonoBehaviour {

		public int index;
		public GameObject junctionObject;
		public List<Connection> connections = new List<Connection>();

		[System.Serializable]
		public class Connection
		{
			// connection is the index of the neighbouring junction in RaceManager.Races. The
			// roadblock closes this junction's end of the road; its first child is the visible block.
			public int connection;
			public Transform roadblock;
			public GameObject roadObject;
			public Transform extraWaypoint;
		}
	}
}
