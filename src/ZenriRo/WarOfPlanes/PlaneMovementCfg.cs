namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// One row of the "FlightParams" sheet: the plane's "Control" stat, its turn rate in degrees
	/// per second and its flight speed in units per second.
	/// </summary>
	public class PlaneMovementCfg
	{
		public string id;
		public float uiParam;
		public float rotationSpeed;
		public float speed;

		public override string ToString()
		{
			return string.Format("[PlaneMovementCfg] id={0}", id);
		}

		public PlaneMovementCfg Clone()
		{
			return (PlaneMovementCfg)MemberwiseClone();
		}
	}
}
