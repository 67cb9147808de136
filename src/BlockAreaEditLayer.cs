/*
 * Drives the stage editor's overlay: taps and edit calls change the playing stage data (portals,
 * transporter loops, fish rectangles), and matching labels and sprites are kept on the "EditLayer"
 * child. Labels are clones of a hidden template label, placed at a grid cell. The per-cell arrays
 * m_transporterState and m_boxHp hold those labels, and ResetPortalEdit and Clear destroy them.
 * Portal and transporter drawing are multi-tap state machines kept in m_portalEditingPoint,
 * m_transporterStartPoint and m_transporterEdit. Fish editing keeps one in-progress BearData with
 * a preview sprite until CreateFish commits it or ClearEditFish drops it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlockAreaEditLayer
{
	private BlockAreaGameMain m_blockArea;
	private Transform editLayer;
	private GameObject baseLabel;
	private GameObject baseSprite;
	/// <summary>
	/// Portal and transporter marker labels, indexed [x, y]. They are created lazily when a cell is
	/// first tapped and all destroyed by ResetPortalEdit.
	/// </summary>
	private UILabel[,] m_transporterState;
	/// <summary>
	/// Hit-point labels indexed [x, y]. RefreshBoxHp creates and destroys them, and Clear destroys
	/// the rest.
	/// </summary>
	private UILabel[,] m_boxHp;
	private UILabel m_transporterStartLabel;
	/// <summary>
	/// First cell of the transporter loop being drawn, or UnAvailablePos when no loop is in
	/// progress.
	/// </summary>
	private Position m_transporterStartPoint;
	/// <summary>
	/// Last accepted cell of the current edit: the entrance for a portal, or the previous cell in
	/// the chain for a transporter.
	/// </summary>
	private Position m_portalEditingPoint;
	/// <summary>
	/// Holds, for each cell of the chain being drawn, the ToInt of the next cell. 0 means the cell
	/// has no outgoing link yet.
	/// </summary>
	private int[,] m_transporterEdit;
	private BearData m_editingFish;
	private UISprite m_editingFishImage;
	/// <summary>
	/// Anchor corner of the fish rectangle, set by the first tap.
	/// </summary>
	private Position m_editingFishStartPos;

	public BlockAreaEditLayer(BlockAreaGameMain blockArea)
	{
		this.m_fishObjects = new List<GameObject>();
		this.m_blockArea = blockArea;
		// The EditLayer child and its BaseLabel/BaseSprite templates must exist, because
		// Transform.Find returns null when a child is missing.
		this.editLayer = blockArea.gameAreaObject.transform.Find("EditLayer");
		this.baseLabel = this.editLayer.Find("BaseLabel").gameObject;
		this.baseSprite = this.editLayer.Find("BaseSprite").gameObject;
		this.m_transporterState = new UILabel[GameUtil.BlockCountX, GameUtil.BlockCountY];
		this.m_boxHp = new UILabel[GameUtil.BlockCountX, GameUtil.BlockCountY];
		// Must come after m_transporterState is allocated, because ResetPortalEdit loops over it.
		this.ResetPortalEdit();
		this.ClearEditFish();
	}

	private List<GameObject> m_fishObjects;

	/// <summary>
	/// Hides the layer and drops portal and transporter edit state and hp labels. Fish sprites and
	/// the in-progress fish are left as they are.
	/// </summary>
	public void Clear()
	{
		this.SetVisible(false);
		this.ResetPortalEdit();
		for (int i = 0; i < GameUtil.BlockCountX; i++)
		{
			for (int j = 0; j < GameUtil.BlockCountY; j++)
			{
				if (this.m_boxHp[i, j] != null)
				{
					UnityEngine.Object.Destroy(this.m_boxHp[i, j].gameObject);
					this.m_boxHp[i, j] = null;
				}
			}
		}
	}

	/// <summary>
	/// Routes a tap by the editor's global edit state. Any other state returns false.
	/// </summary>
	public bool OnTapEditor(Position p)
	{
		bool result = false;
		if (UIStageEditor.EditState == GameEditState.EditBear)
		{
			result = this.EditFish(p.x, p.y);
		}
		if (UIStageEditor.EditState == GameEditState.DeleteBear)
		{
			result = this.DeleteFish(p.x, p.y);
		}
		return result;
	}

	public void SetVisible(bool b)
	{
		this.editLayer.gameObject.SetActive(b);
	}

	private UILabel CreateLabel(int i, int j)
	{
		GameObject gameObject = global::UnityEngine.Object.Instantiate<GameObject>(this.baseLabel);
		gameObject.transform.parent = this.baseLabel.transform.parent;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.gameObject.SetActive(true);
		// The grid y position is negated, so higher row indices are placed lower on the layer.
		gameObject.transform.localPosition = new Vector3((float)this.m_blockArea.GetXPos(i), (float)(-(float)this.m_blockArea.GetYPos(j)));
		return gameObject.GetComponent<UILabel>();
	}

	/// <summary>
	/// Also replaces m_transporterEdit with a fresh zeroed array, which discards any partly drawn
	/// chain.
	/// </summary>
	public void ResetPortalEdit()
	{
		this.m_portalEditingPoint = Position.UnAvailablePos;
		this.m_transporterStartPoint = Position.UnAvailablePos;
		this.m_transporterEdit = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
		if (this.m_transporterStartLabel != null)
		{
			UnityEngine.Object.Destroy(this.m_transporterStartLabel.gameObject);
			this.m_transporterStartLabel = null;
		}
		for (int i = 0; i < GameUtil.BlockCountX; i++)
		{
			for (int j = 0; j < GameUtil.BlockCountY; j++)
			{
				if (this.m_transporterState[i, j] != null)
				{
					UnityEngine.Object.Destroy(this.m_transporterState[i, j].gameObject);
					this.m_transporterState[i, j] = null;
				}
			}
		}
	}

	/// <summary>
	/// Takes two taps. The first marks the entrance with "↓" and returns false. The second records
	/// a portal from the entrance to this cell, flags both cells and resets. It returns true only
	/// on that second tap. Tapping the entrance again returns false and changes nothing.
	/// </summary>
	public bool SetPortal(int i, int j, PortalFlag flag)
	{
		Position position = new Position(i, j);
		if (position == this.m_portalEditingPoint)
		{
			return false;
		}
		if (this.m_transporterState[i, j] == null)
		{
			this.m_transporterState[i, j] = this.CreateLabel(i, j);
			this.m_transporterState[i, j].name = string.Format("Portal({0},{1})", i, j);
		}
		if (!this.m_portalEditingPoint.IsAvailable())
		{
			this.m_transporterState[i, j].text = "↓";
			this.m_portalEditingPoint = position;
			return false;
		}
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		Portal portal = new Portal();
		portal.flag = (int)flag;
		portal.from = this.m_portalEditingPoint;
		portal.to = position;
		// Dictionary.Add throws on a duplicate key. If the entrance already has a portal, the exit
		// entry just added is removed before rethrowing, so the two maps stay paired.
		playingStageData.PortalToMap.Add(portal.to.ToInt(), portal);
		try
		{
			playingStageData.PortalFromMap.Add(portal.from.ToInt(), portal);
		}
		catch
		{
			playingStageData.PortalToMap.Remove(portal.to.ToInt());
			throw;
		}
		// Flags are added only after both map entries have been accepted.
		playingStageData.AddFlag(portal.from.x, portal.from.y, GridFlag.Portal);
		playingStageData.AddFlag(portal.from.x, portal.from.y, GridFlag.PortalStart);
		playingStageData.AddFlag(portal.to.x, portal.to.y, GridFlag.Portal);
		playingStageData.AddFlag(portal.to.x, portal.to.y, GridFlag.PortalEnd);
		this.ResetPortalEdit();
		return true;
	}

	/// <summary>
	/// Draws a closed transporter loop. The first tap sets the start ("S"). Each later tap links
	/// the previous cell to this one, putting an arrow on the previous cell and "E" on the new one.
	/// Tapping the start again commits the loop. Returns true only on commit. Example: taps (2,3),
	/// (3,3), (2,3) store the links (2,3)→(3,3) and (3,3)→(2,3).
	/// </summary>
	public bool SetTransporter(int i, int j)
	{
		Position position = new Position(i, j);
		// Rejects tapping the previous cell again. This also means tapping the start right after
		// placing it cannot close a one-cell loop.
		if (position == this.m_portalEditingPoint)
		{
			return false;
		}
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		// Cells already in a committed transporter loop are rejected.
		if (playingStageData.TransporterFromMap.ContainsKey(position.ToInt()) || playingStageData.TransporterToMap.ContainsKey(position.ToInt()))
		{
			return false;
		}
		if (this.m_transporterState[i, j] == null)
		{
			this.m_transporterState[i, j] = this.CreateLabel(i, j);
			this.m_transporterState[i, j].depth = 1;
			this.m_transporterState[i, j].name = string.Format("Transporter({0},{1})", i, j);
		}
		if (!this.m_transporterStartPoint.IsAvailable())
		{
			this.m_transporterStartPoint.Set(i, j);
			this.m_transporterStartLabel = this.CreateLabel(i, j);
			this.m_transporterStartLabel.color = Color.black;
			this.m_transporterStartLabel.text = "S";
		}
		else
		{
			if (position == this.m_transporterStartPoint)
			{
				// Closes the chain by linking its last cell back to the start.
				this.m_transporterEdit[this.m_portalEditingPoint.x, this.m_portalEditingPoint.y] = position.ToInt();
				bool flag = true;
				Position position2 = new Position(this.m_transporterStartPoint.x, this.m_transporterStartPoint.y);
				// Walks the links from the start, writing one flag-2 Portal per hop into both
				// transporter maps, until a hop lands back on the start.
				while (flag)
				{
					Position p = default(Position);
					p.FromInt(this.m_transporterEdit[position2.x, position2.y]);
					if (p == this.m_transporterStartPoint)
					{
						// The loop body still runs after this, so the closing hop back to the
						// start is written too.
						flag = false;
					}
					Portal portal = new Portal();
					portal.from = position2;
					portal.to = p;
					portal.flag = 2;
					playingStageData.TransporterToMap.Add(portal.to.ToInt(), portal);
					playingStageData.TransporterFromMap.Add(portal.from.ToInt(), portal);
					// Ice is cleared on both ends of each hop, and their backgrounds are redrawn.
					playingStageData.RemoveAllIce(portal.to);
					playingStageData.RemoveAllIce(portal.from);
					this.m_blockArea.RefreshBackImageEditor(portal.to);
					this.m_blockArea.RefreshBackImageEditor(portal.from);
					position2 = new Position(p.x, p.y);
				}
				this.ResetPortalEdit();
				return true;
			}
			// A cell that already has an outgoing link is refused, so the chain cannot branch or
			// cross itself except by closing at the start.
			if (this.m_transporterEdit[position.x, position.y] != 0)
			{
				return false;
			}
			this.m_transporterEdit[this.m_portalEditingPoint.x, this.m_portalEditingPoint.y] = position.ToInt();
			UILabel uilabel = this.m_transporterState[this.m_portalEditingPoint.x, this.m_portalEditingPoint.y];
			UILabel uilabel2 = this.m_transporterState[position.x, position.y];
			uilabel.text = this.GetTransporterString(this.m_portalEditingPoint, position);
			uilabel2.text = "E";
		}
		// Reached on the first tap and on each extension. The current cell becomes the previous
		// cell for the next tap.
		this.m_portalEditingPoint.Set(i, j);
		return false;
	}

	/// <summary>
	/// Gives an arrow when `to` is an orthogonal neighbour, otherwise "(x,y)" of `to`. Example:
	/// (2,3)→(2,4) matches from.y == to.y - 1 and gives "↓".
	/// </summary>
	private string GetTransporterString(Position from, Position to)
	{
		if (from.x == to.x && from.y == to.y + 1)
		{
			return "↑";
		}
		if (from.x == to.x && from.y == to.y - 1)
		{
			return "↓";
		}
		if (from.x == to.x + 1 && from.y == to.y)
		{
			return "←";
		}
		if (from.x == to.x - 1 && from.y == to.y)
		{
			return "→";
		}
		return string.Format("({0},{1})", to.x, to.y);
	}

	/// <summary>
	/// Checks in order: a transporter starting here, a portal entrance, then a portal exit. For a
	/// transporter, it follows hops from the tapped cell, removing each one, until it returns to
	/// that cell. Ice and background are not restored.
	/// </summary>
	public bool DelPortal(int i, int j)
	{
		Position position = new Position(i, j);
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		if (playingStageData.TransporterFromMap.ContainsKey(position.ToInt()))
		{
			Position p = position;
			for (;;)
			{
				Portal portal = playingStageData.TransporterFromMap[p.ToInt()];
				playingStageData.TransporterFromMap.Remove(portal.from.ToInt());
				playingStageData.TransporterToMap.Remove(portal.to.ToInt());
				p = portal.to;
				if (p == position)
				{
					break;
				}
			}
			return true;
		}
		if (playingStageData.PortalFromMap.ContainsKey(position.ToInt()))
		{
			Portal p2 = playingStageData.PortalFromMap[position.ToInt()];
			this._DelPortal(p2);
			return true;
		}
		if (playingStageData.PortalToMap.ContainsKey(position.ToInt()))
		{
			Portal p3 = playingStageData.PortalToMap[position.ToInt()];
			this._DelPortal(p3);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Undoes SetPortal: removes both map entries and the four grid flags it added.
	/// </summary>
	private void _DelPortal(Portal p)
	{
		this.m_blockArea.PlayingStageData.PortalFromMap.Remove(p.from.ToInt());
		this.m_blockArea.PlayingStageData.PortalToMap.Remove(p.to.ToInt());
		this.m_blockArea.PlayingStageData.RemoveFlag(p.from.x, p.from.y, GridFlag.Portal);
		this.m_blockArea.PlayingStageData.RemoveFlag(p.from.x, p.from.y, GridFlag.PortalStart);
		this.m_blockArea.PlayingStageData.RemoveFlag(p.to.x, p.to.y, GridFlag.Portal);
		this.m_blockArea.PlayingStageData.RemoveFlag(p.to.x, p.to.y, GridFlag.PortalEnd);
	}

	/// <summary>
	/// Sizes the sprite to Range in cells, with a top-left pivot. Upright, it sits half a cell left
	/// of and above the start cell's point. When Range.x &gt; Range.y, the width and height are
	/// swapped and the sprite is rotated 90°. Example: Range (3,1) gives one cell wide, three cells
	/// high, and a y of -GetYPos(start.y) - curBlockHeight/2, using integer halves.
	/// </summary>
	private void RefreshFishImage(UISprite fishImage, BearData fish)
	{
		fishImage.spriteName = "FishOnGround";
		fishImage.gameObject.SetActive(true);
		fishImage.pivot = UIWidget.Pivot.TopLeft;
		int curBlockWidth = (int)this.m_blockArea.CurBlockWidth;
		int curBlockHeight = (int)this.m_blockArea.CurBlockHeight;
		if (fish.Range.x > fish.Range.y)
		{
			fishImage.width = curBlockWidth * fish.Range.y;
			fishImage.height = curBlockHeight * fish.Range.x;
			fishImage.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
			fishImage.transform.localPosition = new Vector3((float)(this.m_blockArea.GetXPos(fish.StartPos.x) - curBlockWidth / 2), (float)(-this.m_blockArea.GetYPos(fish.StartPos.y) - (fish.Range.y * 2 - 1) * (curBlockHeight / 2)));
		}
		else
		{
			fishImage.width = (int)(this.m_blockArea.CurBlockWidth * fish.Range.x);
			fishImage.height = (int)(this.m_blockArea.CurBlockHeight * fish.Range.y);
			fishImage.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			fishImage.transform.localPosition = new Vector3((float)(this.m_blockArea.GetXPos(fish.StartPos.x) - curBlockWidth / 2), (float)(-this.m_blockArea.GetYPos(fish.StartPos.y) + curBlockHeight / 2));
		}
	}

	/// <summary>
	/// Every call destroys the previous fish sprites. With true, it redraws one black sprite per
	/// fish in BearGameList. With false, it only removes them.
	/// </summary>
	public void ShowFish(bool b)
	{
		for (int i = 0; i < this.m_fishObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(this.m_fishObjects[i]);
		}
		this.m_fishObjects.Clear();
		if (!b)
		{
			return;
		}
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		for (int i = 0; i < playingStageData.BearGameList.Count; i++)
		{
			BearData fish = playingStageData.BearGameList[i];
			GameObject gameObject = Util.CopyObject(this.baseSprite, this.baseSprite.transform.parent);
			this.m_fishObjects.Add(gameObject);
			UISprite fishImage = gameObject.GetComponent<UISprite>();
			this.RefreshFishImage(fishImage, fish);
			fishImage.color = new Color(0f, 0f, 0f);
		}
	}

	/// <summary>
	/// The first valid tap makes a 1x1 fish and its preview. Later taps treat the tap and the
	/// anchor as opposite corners, normalised by min and max. Example: anchor (4,2) and tap (2,5)
	/// give StartPos (2,2), Range (3,4) and BearSize 12. If any covered cell is blocked, the call
	/// returns false and keeps the previous shape.
	/// </summary>
	public bool EditFish(int x, int y)
	{
		if (this.CannotCreateFish(x, y))
		{
			return false;
		}
		if (this.m_editingFish == null)
		{
			this.m_editingFish = new BearData();
			this.m_editingFishStartPos.Set(x, y);
			this.m_editingFish.StartPos.Set(x, y);
			this.m_editingFish.Range.Set(1, 1);
			this.m_editingFish.BearSize = 1;
			this.m_editingFishImage = Util.CopyObject(this.baseSprite, this.baseSprite.transform.parent).GetComponent<UISprite>();
			this.RefreshFishImage(this.m_editingFishImage, this.m_editingFish);
		}
		else
		{
			Position position = new Position(x, y);
			int num;
			int num2;
			if (position.x < this.m_editingFishStartPos.x)
			{
				num = position.x;
				num2 = this.m_editingFishStartPos.x;
			}
			else
			{
				num = this.m_editingFishStartPos.x;
				num2 = position.x;
			}
			int num3;
			int num4;
			if (position.y < this.m_editingFishStartPos.y)
			{
				num3 = position.y;
				num4 = this.m_editingFishStartPos.y;
			}
			else
			{
				num3 = this.m_editingFishStartPos.y;
				num4 = position.y;
			}
			for (int i = num; i <= num2; i++)
			{
				for (int j = num3; j <= num4; j++)
				{
					if (this.CannotCreateFish(i, j))
					{
						return false;
					}
				}
			}
			this.m_editingFish.StartPos.Set(num, num3);
			this.m_editingFish.Range.Set(num2 - num + 1, num4 - num3 + 1);
			this.m_editingFish.BearSize = this.m_editingFish.Range.x * this.m_editingFish.Range.y;
			this.RefreshFishImage(this.m_editingFishImage, this.m_editingFish);
		}
		return true;
	}

	/// <summary>
	/// Removes the first fish covering the cell. Ground fish are cleared before the list changes
	/// and regenerated afterwards, then the overlay is redrawn.
	/// </summary>
	public bool DeleteFish(int x, int y)
	{
		bool result = false;
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		for (int i = 0; i < playingStageData.BearGameList.Count; i++)
		{
			BearData bearData = playingStageData.BearGameList[i];
			if (x >= bearData.StartPos.x && x < bearData.StartPos.x + bearData.Range.x && y >= bearData.StartPos.y && y < bearData.StartPos.y + bearData.Range.y)
			{
				this.m_blockArea.ClearGroundFish();
				playingStageData.BearGameList.RemoveAt(i);
				playingStageData.BearCount--;
				playingStageData.BearSourceMap.Remove(bearData.StartPos.ToInt());
				result = true;
				this.m_blockArea.GenerateFishObject();
				break;
			}
		}
		if (result)
		{
			this.ShowFish(true);
		}
		return result;
	}

	/// <summary>
	/// A cell is blocked if a committed fish covers it or its GridData value is 0. The in-progress
	/// fish is not in BearGameList, so it never blocks itself.
	/// </summary>
	private bool CannotCreateFish(int x, int y)
	{
		StageData playingStageData = this.m_blockArea.PlayingStageData;
		for (int i = 0; i < playingStageData.BearGameList.Count; i++)
		{
			BearData bearData = playingStageData.BearGameList[i];
			if (x >= bearData.StartPos.x && x < bearData.StartPos.x + bearData.Range.x && y >= bearData.StartPos.y && y < bearData.StartPos.y + bearData.Range.y)
			{
				return true;
			}
		}
		return playingStageData.GridData[x, y] == 0;
	}

	/// <summary>
	/// Commits m_editingFish to the stage. Ground fish are cleared before the change and
	/// regenerated after it. The preview is destroyed before ShowFish redraws the overlay.
	/// </summary>
	public void CreateFish()
	{
		this.m_blockArea.ClearGroundFish();
		this.m_blockArea.PlayingStageData.BearCount++;
		this.m_blockArea.PlayingStageData.BearGameList.Add(this.m_editingFish);
		List<BearData> list = new List<BearData>();
		list.Add(this.m_editingFish);
		this.m_blockArea.PlayingStageData.BearSourceMap.Add(this.m_editingFish.StartPos.ToInt(), list);
		this.ClearEditFish();
		this.m_blockArea.GenerateFishObject();
		this.ShowFish(true);
	}

	public void ClearEditFish()
	{
		this.m_editingFish = null;
		this.m_editingFishStartPos = Position.UnAvailablePos;
		if (this.m_editingFishImage != null)
		{
			UnityEngine.Object.Destroy(this.m_editingFishImage.gameObject);
		}
		this.m_editingFishImage = null;
	}

	/// <summary>
	/// Creates a label showing hp, offset 20 units from the cell point, when hp first becomes
	/// positive, and destroys it at 0. When a label exists and hp stays positive, nothing changes.
	/// A negative hp matches neither branch.
	/// </summary>
	public void RefreshBoxHp(int x, int y, int hp)
	{
		if (hp == 0 && this.m_boxHp[x, y] != null)
		{
			UnityEngine.Object.Destroy(this.m_boxHp[x, y].gameObject);
			this.m_boxHp[x, y] = null;
		}
		if (hp > 0 && this.m_boxHp[x, y] == null)
		{
			this.m_boxHp[x, y] = this.CreateLabel(x, y);
			Vector3 localPosition = this.m_boxHp[x, y].transform.localPosition;
			this.m_boxHp[x, y].transform.localPosition = new Vector3(localPosition.x + 20f, localPosition.y + 20f);
			this.m_boxHp[x, y].text = hp.ToString();
		}
	}
}
