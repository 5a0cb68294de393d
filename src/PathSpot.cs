using UnityEngine;

/// <summary>
/// Marker on a map field (path dots and the no-way, nuke, bomb and tower cursors). Once placed it
/// bobs gently above its spot; placed towers remove this component to stand still.
/// </summary>
public class PathSpot : MonoBehaviour
{
	private Vector3 m_position;
	private bool m_placed = false;

	public void setPosition(Vector3 position)
	{
		m_position = position;
		m_placed = true;
		transform.position = position;
	}

	private void Update()
	{
		if (m_placed)
			transform.position = m_position + new Vector3(0, (1f + Mathf.Sin(Time.time * 4f)) * 0.05f, 0);
	}
}
