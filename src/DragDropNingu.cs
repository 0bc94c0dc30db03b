/*
 * A draggable tool icon that passes clicks, drag moves and releases to its UINingu owner, which
 * decides whether the spot under the icon accepts it. While dragging, a separate move sprite draws
 * the icon at double scale. On release the scale and sprites are restored, the drop is reported,
 * and the usable flag is reset.
 */
using UnityEngine;
using System;
using Malee;



public class DragDropNingu : UIDragDropItem
{
	[SerializeField]
	UINingu manager;

	[SerializeField]
	UI2DSprite self;

	[SerializeField]
	Sprite init_sprite;

	[SerializeField]
	Color init_color;

	[SerializeField]
	UI2DSprite move_sprite;

	[SerializeField]
	UI2DSprite notuse;

	[SerializeField]
	int index;

	public bool IsActive
	{
		get
		{
			if(self != null)
				return self.cachedGameObject.activeSelf;

			return false;
		}
		set
		{
			if(self != null)
				self.SetActive(value);
		}
	}

	bool isuse = true;


	/// <summary>
	/// Setting the same value does nothing. Otherwise the notuse overlay is enabled only while
	/// unusable, and the move sprite turns gray or goes back to init_color.
	/// </summary>
	public bool IsUse
	{
		get
		{
			return isuse;
		}
		set
		{
			if(isuse == value)  return;
			isuse = value;

			if(notuse != null)
				notuse.enabled = !isuse;

			if(move_sprite != null)
				move_sprite.color = isuse == false ? Color.gray : init_color;
		}
	}

	public Vector3 LocalScale
	{
		get{ return mTrans.localScale; }
		set{ mTrans.localScale = value; }
	}


	public int Index{ get{ return index; } }
	public bool IsIndexCheck(UINingu.Index value)
	{
		return index ==(int)value;
	}

	void OnItemClick()
	{
		if(manager.IsLock)     return;
		manager.OnItemPress(this);
	}


	protected override void OnDragDropStart()
	{
		// A locked owner cancels the start, so neither the sprite swap nor the base drag begins.
		if(manager.IsLock)     return;

		move_sprite.enabled = true;
		self.enabled        = false;

		base.OnDragDropStart();
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		LocalScale = Vector3.one * 2f;
		base.OnDragDropMove(delta);

		manager.OnItemDragDropMove(this);
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		LocalScale = Vector3.one;
		
		move_sprite.enabled = false;
		self.enabled = true;

		base.OnDragDropRelease(surface);

		manager.OnItemDragDropRelease(surface,this);

		// This reset comes after the owner has read IsUse, so the next drag starts from the usable
		// look.
		IsUse = true;
	}
}
