/*
 * Holds one plane's stats as value-type groups for identity, flight control, machine gun and bomb
 * dropper, plus a health value. The constructor fills them with hard-coded defaults.
 * LoadStatsFromXMLByName can then overwrite them from a matching XML element. The getters hand out
 * struct copies, and no setters are shown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes
{
	public class PlaneStats 
	{
		public enum PlaneType
		{ 
			FIGHTER,
			ATTACK,
			BOMBER,
			
			/// <summary>
			/// Placed after the three real types, so its value equals their count: 3.
			/// </summary>
			PT_COUNT
		};
		
		public struct GeneralPlaneParams
		{
			public PlaneType typeOfPlane;
			public int model3DIndex;
			public string skinPath;
			public string nameOfPlane;
		}
		
		public struct PlaneControlStats
		{
			public float 	maxSpeed;
			public float 	minSpeed;
			public float 	airFriction;
			public float 	rotateSpeed;
			public float 	burrelRollSpeed;
			public float 	compensatedGravity;
			public float	upDirectionGravityCoeff;
		}
		
		/// <summary>
		/// Common weapon values, embedded as baseParam in both the machine gun and the bomb dropper
		/// structs.
		/// </summary>
		public struct PlaneBaseGun
		{
			public float 	damagePerShot;
			public float	rateOfFire;
			public float	reloadTime;
			public int clipSize;
		}
		public struct PlaneMachineGun
		{
			public PlaneBaseGun baseParam;
			public float rangeOfGun;
			public float spreadAngle;
		}
		
		public struct PlaneBombDropper
		{
			public PlaneBaseGun baseParam;
			public float explosionRadius;
			public float safeTimer;
		}

		GeneralPlaneParams 	planeParams;
		PlaneControlStats 	controlStats;
		PlaneMachineGun		machineGunStats;
		PlaneBombDropper	bombDropperStats;
		float health;
		
		static Dictionary<string, int> mc;
		
		
		public PlaneStats()
		{
			InitWithDefault();
		}
		
		/// <summary>
		/// These values stay in effect if the XML is never loaded or has no matching plane element.
		/// </summary>
		void InitWithDefault()
		{
			health = 100.0f;
			planeParams.typeOfPlane = PlaneType.ATTACK;
			planeParams.nameOfPlane = "Plane";
			planeParams.skinPath = string.Empty;
			planeParams.model3DIndex = 0;
			controlStats.rotateSpeed = 180.0f;
			controlStats.maxSpeed = 20.0f;
			controlStats.minSpeed = 5.0f;
			controlStats.compensatedGravity = 9.0f;
			controlStats.upDirectionGravityCoeff = 0.5f;
			controlStats.burrelRollSpeed = 180.0f;
			controlStats.airFriction = 0.01f;
			
			machineGunStats.baseParam.damagePerShot = 10.0f;
			machineGunStats.baseParam.clipSize = 10;
			machineGunStats.baseParam.reloadTime = 1.0f;
			machineGunStats.baseParam.rateOfFire = 10.0f;
			machineGunStats.rangeOfGun = 20.0f;
			machineGunStats.spreadAngle = 20.0f;
			
			bombDropperStats.baseParam.clipSize = 2;
			bombDropperStats.baseParam.damagePerShot = 100.0f;
			bombDropperStats.baseParam.rateOfFire = 1.0f;
			bombDropperStats.baseParam.reloadTime = 10.0f;
			bombDropperStats.explosionRadius = 3.0f;
			bombDropperStats.safeTimer = 2.0f;
		}
		
		/// <summary>
		/// Each getter returns a struct, so the caller gets a copy, and editing it does not change
		/// this object.
		/// </summary>
		public GeneralPlaneParams GetGeneralParams()
		{
			return planeParams;
		}
		
		public PlaneControlStats GetControlsParams()
		{
			return controlStats;
		}
		
		public float GetHealth()
		{
			return health;
		}
		
		public PlaneMachineGun GetMachineGunParams()
		{
			return machineGunStats;
		}
		
		public PlaneBombDropper GetBombDropperParams()
		{
			return bombDropperStats;
		}
		
		/// <summary>
		/// Only the first element whose type attribute equals planeTypeName is applied. If none
		/// match, the current stats remain. An element without a type attribute makes GetNamedItem
		/// return null, and reading Value then throws.
		/// </summary>
		public void LoadStatsFromXMLByName(string xmlText, string planeTypeName)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, external resources named in the text, such as a referenced DTD,
			// are not fetched while loading.
			doc.XmlResolver = null;
			doc.LoadXml(xmlText);
			// The path is relative to the document, so only plane elements that are direct
			// children of a root element named planes are considered.
			System.Xml.XmlNodeList nodes = doc.SelectNodes("planes/plane");
			foreach (System.Xml.XmlNode node in nodes)
			{
				if ((node.Attributes.GetNamedItem ("type")).Value == planeTypeName)
				{
					ApplyStatsFromXMLNode(node);
					break;
				}
			}
		}
		
		/// <summary>
		/// Every child element and attribute read here must exist, or a null reference is thrown.
		/// Fields are assigned in order, so a failure partway leaves the earlier groups updated and
		/// the later ones unchanged. Convert.ToSingle and ToInt32 use the current culture, so "0.5"
		/// may fail or parse differently under a comma-decimal culture.
		/// </summary>
		void ApplyStatsFromXMLNode(System.Xml.XmlNode node)
		{
			System.Xml.XmlNode healthNode = node.SelectSingleNode ("health");
			health = System.Convert.ToSingle ( healthNode.Attributes.GetNamedItem ("val").Value );
			
			System.Xml.XmlNode baseNode = node.SelectSingleNode("base");
			// The class attribute goes through GetPlaneTypeByName, so an unknown class becomes
			// FIGHTER rather than throwing.
			planeParams.typeOfPlane = GetPlaneTypeByName((baseNode.Attributes.GetNamedItem ("class")).Value);
			planeParams.model3DIndex = System.Convert.ToInt32((baseNode.Attributes).GetNamedItem("model3DIdx").Value);
			planeParams.skinPath = (baseNode.Attributes).GetNamedItem ("baseSkin").Value; 
			planeParams.nameOfPlane = (baseNode.Attributes).GetNamedItem("name").Value;
			
			System.Xml.XmlNode aDynNode = node.SelectSingleNode("airDynamic");
			controlStats.airFriction = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("airFriction").Value);
			controlStats.burrelRollSpeed = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("burrelRollSpeed").Value);
			controlStats.compensatedGravity = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("compensatedGravity").Value);
			controlStats.maxSpeed = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("maxSpeed").Value);
			controlStats.minSpeed = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("minSpeed").Value);
			controlStats.rotateSpeed = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("rotateSpeed").Value);
			controlStats.upDirectionGravityCoeff = System.Convert.ToSingle((aDynNode.Attributes).GetNamedItem("upDirectionGravityCoeff").Value);
			
			System.Xml.XmlNode machineGunNode = node.SelectSingleNode("machineGun");
			machineGunStats.baseParam.clipSize = System.Convert.ToInt32((machineGunNode.Attributes).GetNamedItem("clipSize").Value);
			machineGunStats.baseParam.damagePerShot = System.Convert.ToSingle((machineGunNode.Attributes).GetNamedItem("damagePerShot").Value);
			machineGunStats.baseParam.rateOfFire = System.Convert.ToSingle((machineGunNode.Attributes).GetNamedItem("rateOfFire").Value);
			machineGunStats.baseParam.reloadTime = System.Convert.ToSingle((machineGunNode.Attributes).GetNamedItem("reloadTime").Value);
			machineGunStats.rangeOfGun = System.Convert.ToSingle((machineGunNode.Attributes).GetNamedItem("rangeOfGun").Value);
			machineGunStats.spreadAngle = (System.Convert.ToSingle((machineGunNode.Attributes).GetNamedItem("spreadAngle").Value));
			
			System.Xml.XmlNode bombDropperNode = node.SelectSingleNode("bombDropper");
			bombDropperStats.baseParam.clipSize = System.Convert.ToInt32((bombDropperNode.Attributes).GetNamedItem("clipSize").Value);
			bombDropperStats.baseParam.damagePerShot = System.Convert.ToSingle((bombDropperNode.Attributes).GetNamedItem("damagePerShot").Value);
			bombDropperStats.baseParam.rateOfFire = System.Convert.ToSingle((bombDropperNode.Attributes).GetNamedItem("rateOfFire").Value);
			bombDropperStats.baseParam.reloadTime = System.Convert.ToSingle((bombDropperNode.Attributes).GetNamedItem("reloadTime").Value);
			bombDropperStats.explosionRadius = System.Convert.ToSingle((bombDropperNode.Attributes).GetNamedItem("explosionRadius").Value);
			bombDropperStats.safeTimer = System.Convert.ToSingle((bombDropperNode.Attributes).GetNamedItem("safeTimer").Value);
		}
		
		/// <summary>
		/// The match is exact and case-sensitive. For example, "Bomber" or "" falls through the
		/// switch and yields FIGHTER, the same as "fighter".
		/// </summary>
		PlaneType GetPlaneTypeByName(string name)
		{
			switch ( name )
			{
				case "attack": return PlaneType.ATTACK;
				case "fighter": return PlaneType.FIGHTER;
				case "bomber": return PlaneType.BOMBER;
			}
			
			return PlaneType.FIGHTER;
		}
	};
}
