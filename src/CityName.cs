using UnityEngine;

/// <summary>
/// Caption over a town, city, factory or airport: its name in the owner's colour, marked when the
/// field holds the capital flag.
/// </summary>
public class CityName : MonoBehaviour {
	public UILabel label;

	private MapField m_field;
	private string m_name;

	// Syllables of the names given to places that have none.
	private static readonly string[] SYLLABLES = new string[] {
		"ka", "lo", "mi", "ran", "to", "vel", "dor", "sa", "ber", "ni", "go", "ta", "zu", "pol", "ek", "am"
	};

	public void setField(MapField field) {
		m_field = field;
	}

	public string getCityName() {
		return m_name;
	}

	// name null keeps the current name and only refreshes the look (owner, flag).
	public void updateLabel(string name) {
		if (name != null)
			m_name = name;
		if (m_name == null)
			m_name = makeName(m_field.map_x, m_field.map_y);

		label.text = (m_field.hasFlag ? "* " : "") + m_name;
		label.color = m_field.ownedByParty >= 0 ? GameSetup.PARTY_COLORS[m_field.ownedByParty] : Color.white;
	}

	// The same field gets the same name on every client.
	private static string makeName(int x, int y) {
		int seed = x * 31 + y * 17;
		string name = string.Empty;
		for (int i = 0; i < 2 + seed % 2; i++) {
			name += SYLLABLES[(seed + i * 7 + x * i) % SYLLABLES.Length];
		}
		return name.Substring(0, 1).ToUpper() + name.Substring(1);
	}
}
