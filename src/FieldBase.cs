/// Base for all types of fields
public class FieldBase
{
	/// land type
	public FieldType type;

	/// coordinates on map (0 to MAP_RAW size)
	public int map_x, map_y;

	/// does unit hold flag on field
	public bool hasFlag;

	/// is toxic
	public bool toxic;

	/// does field hold a tower
	public bool tower;

	/// field's vertical height
	public float height;

	/// if there is a road
	public bool road;
	/// <summary>
	/// Road target coordinates stored as bytes, so they only hold values 0 to 255.
	/// </summary>
	public byte road_to_x, road_to_y;

	/// town name, if there is town (used for level names)
	public string town_name;

	/// what party does current field belong
	public int ownedByParty = -1;

	/// what cities party supports
	public int supportsParty = -1;

	/// does city have party units
	public int friendlyParty = -1;

	/// condition
	private float mCondition = 1f;

	/// get/set condition
	public float condition
	{
		get { return mCondition; }
		set
		{
			mCondition = value;
			// Condition is bounded at 1 (intact).
			if (mCondition > 1f)
				mCondition = 1f;
		}
	}
}
