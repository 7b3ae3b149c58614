/*
 * Holds the card textures and the grid-cell, arrow and unit-highlight materials assigned in the
 * Inspector, as a scene singleton that survives scene loads. Awake replaces the eight arrow
 * materials with private copies, and OnSingletonInit detaches the object so that it can persist.
 */
using UnityEngine;
using SelroVan.GameData;

public class MaterialManager : SingletonOneScene<MaterialManager>
{
	public string cardTexturesFolder;
	public Texture[] cardTextures;
	public Texture cardEmptyTexture;
	public Material cellMoveNormal;
	public Material cellMoveSelected;
	public Material cellMoveEnd;
	public Material cellTargetNormal;
	public Material cellTargetSelected;
	public Material cellTargetSelectedFriend;
	public Material cellTargetRange;
    public Material cellTargetRadius;
    public Material cellTargetRadiusFriend;
	public Material cellArrowUp;
	public Material cellArrowUpSelected;
	public Material cellArrowRight;
	public Material cellArrowRightSelected;
	public Material cellArrowDown;
	public Material cellArrowDownSelected;
	public Material cellArrowLeft;
	public Material cellArrowLeftSelected;
	public Material cellExtendedRange;
	public Material highlightAlly;
	public Material highlightEnemy;

    private void Awake()
    {
        SingletonOneScene<MaterialManager>.Instance();
		// new Material(source) makes a copy, so any runtime change to these arrow materials
		// touches only this instance's copies and not the shared assets referenced elsewhere.
		cellArrowUp = new Material(cellArrowUp);
		cellArrowUpSelected = new Material(cellArrowUpSelected);
		cellArrowRight = new Material(cellArrowRight);
		cellArrowRightSelected = new Material(cellArrowRightSelected);
		cellArrowDown = new Material(cellArrowDown);
		cellArrowDownSelected = new Material(cellArrowDownSelected);
		cellArrowLeft = new Material(cellArrowLeft);
		cellArrowLeftSelected = new Material(cellArrowLeftSelected);
	}

    protected override void OnSingletonInit()
    {
        base.OnSingletonInit();

        // Unity keeps only root objects across scene loads, so the parent is cleared before
        // DontDestroyOnLoad.
        transform.parent = null;
        DontDestroyOnLoad(this.gameObject);
        DontDestroyOnLoad(this);
    }

	public void UpdateCardTextures()
	{
	}
}
