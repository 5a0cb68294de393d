/*
 * Builds a grid of clickable flag buttons from a sprite atlas once, on Awake. It clones the button
 * template for each atlas sprite, parents the clone to this object and assigns it that sprite. It
 * stops when the atlas runs out of sprites.
 */
using UnityEngine;

public class FlagChoice : MonoBehaviour {
	public FlagButton button;
	public UIAtlas flag_atlas;
	
	void Awake() {
        createFlagGrid();
	}

	void Update () {
	
	}

    private void createFlagGrid() {
        // The outer loop walks columns (x) and the inner loop walks rows (y). Sprite index =
        // column * 16 + row, so the sprites fill each column top to bottom before moving right.
        // The grid holds at most 256 cells.
        for (int i = 0; i < 16; i++) {
            for (int j = 0; j < 16; j++)  {
                int index = i * 16 + j;

                if (index >= flag_atlas.spriteList.Count)  {
                    return;
                }

                FlagButton flag = (FlagButton)Object.Instantiate(button);
                flag.transform.parent = transform;

                // These are integer divisions, so 17/2 gives 8. The first cell (0,0) lands at
                // (-165, 128), and each step moves 22 right or 17 down.
                float posx = i * 22 - 352/2 + 22/2;
                float posy = -j * 17 + 272/2 - 17/2;

                flag.transform.localPosition = new Vector3(posx, posy, -30);
                flag.transform.localScale = new Vector3(1f, 1f, 1f);

                flag.flag.atlas = flag_atlas;
                flag.flag.spriteName = flag_atlas.spriteList[index].name;
            }
        }
    }

    private void hideFlags() {
        gameObject.SetActive(false);
    }
}
