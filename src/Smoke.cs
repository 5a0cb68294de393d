/*
 * Places a smoke object just above its MapField at a small random offset and shrinks it toward
 * zero scale each frame. Once small enough, it clears the field's smoke reference and destroys
 * itself.
 */
using UnityEngine;

public class Smoke : MonoBehaviour
{

	public MapField field;
	// Use this for initialization
	void Start ()
	{
		this.transform.localScale = new Vector3(-1, 1, 1);
		Vector3 pos = new Vector3(field.x, field.getAbsHeight()+0.5f, field.y);
		pos += new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.5f, 0.5f));

		this.transform.position = pos;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 sc = this.transform.localScale;
		// The starting scale (-1,1,1) has a magnitude of about 1.73.
		if(sc.magnitude < 0.5) {
			field.smoke = null;
			GameObject.Destroy(this.gameObject);
			return;
		}
		sc = Vector3.Lerp(sc, Vector3.zero, Time.deltaTime*0.0025f);
		this.transform.localScale = sc;
	}
}
