/*
 * Builds and animates the grid's transporters: fixed portal pairs (flag 1) and moving transporter
 * rings (flag above 1) read from the stage data's portal maps. Call InitSingleton first to find
 * the template objects under GridPool, then InitLogic to scale them and rebuild transporterMap,
 * then GeneratePortalGameObject to clone the art for each cell. Each turn, SetNeedMove arms a move
 * and OnDropEnd turns every unblocked ring into AutoMoveBlock entries stamped with a start time.
 * Update then drives them by elapsed-time ratio, and UpdateDropEnd writes the results into the
 * shared block, grid-data and background arrays and resets the start time to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class GameTransporter{
	
	public static GameTransporter Singleton;
	
	/// <summary>
	/// Framed sprites of every transporter layer made by GeneratePortalLine or
	/// GeneratePortalCorner; SetFramedLoop toggles them all, and Clear only drops the references.
	/// </summary>
	private List<FramedSprite> m_transporterFramed = new List<FramedSprite> ();
	/// <summary>
	/// Side-plate clones made by the GeneratePortalSide methods; Clear destroys each one before
	/// emptying the list.
	/// </summary>
	private List<GameObject> m_transporterSides = new List<GameObject>();
	/// <summary>
	/// True at each cell that is a key of TransporterFromMap or TransporterToMap; InitLogic
	/// rebuilds it at BlockCountX by BlockCountY.
	/// </summary>
	public  bool[,]           transporterMap;
	
	private GridData[,]       m_gridDatas;
	private CapBlock[,]       m_blocks;
	private GridSprites[,]    m_gridBackImage;
	/// <summary>
	/// Raised by SetNeedMove, and only when m_hasAutoPortal is set; OnDropEnd lowers it before
	/// building moves.
	/// </summary>
	private bool              m_needAutoPortalMove;
	/// <summary>
	/// 0 means no ring move is running. OnDropEnd sets it to the game time and UpdateDropEnd sets
	/// it back to 0, which IsAutoProtalMoveEnd checks.
	/// </summary>
	private float             m_autoMoveStartTime;
	private Transform         m_gridInstance;
	private GameObject        m_TransPorterAni1;
	private GameObject        m_TransPorterAni2;
	private GameObject        m_transporterBottom;
	private GameObject        m_transporterTop;
	private GameObject        m_transporterLeft;
	private GameObject        m_transporterRight;
	private GameObject        m_transporterGrid;
	/// <summary>
	/// Set by GeneratePortalGameObject once a moving transporter (flag above 1) is built; cleared
	/// by Clear and InitLogic.
	/// </summary>
	private bool              m_hasAutoPortal;
	/// <summary>
	/// One entry per portal of each ring moving this turn, filled by OnDropEnd and emptied by
	/// UpdateDropEnd.
	/// </summary>
	private List<AutoMoveBlock> m_autoMoveList = new List<AutoMoveBlock>();
	
	protected BlockAreaGame m_blockArea; //环境
	
	public GameTransporter(BlockAreaGame blockArea){
		m_blockArea = blockArea;
	}
	
	public float AutoMoveStartTime{
		get{ return m_autoMoveStartTime; }
		set{ m_autoMoveStartTime = value; }
	}
	
	public void DeepCopy(GameTransporter copy){}
	
	/// <summary>
	/// Publishes this instance as Singleton and keeps the caller's arrays, so writes in
	/// UpdateDropEnd land in the caller's arrays. It also caches the GridPool templates that every
	/// Generate method clones, so it must run before InitLogic.
	/// </summary>
	public void InitSingleton(GridSprites[,] gridBackImage,CapBlock[,] blocks, GridData[,] gridDatas){
		Singleton = this;
		this.m_gridDatas = gridDatas;
		this.m_blocks = blocks;
		m_gridInstance = GameState.Instance.GameArea.transform.Find("GridPool/GridInstance");
		m_gridBackImage = gridBackImage;
		
		Transform gridPool     = GameState.Instance.GameArea.transform.Find("GridPool");
		m_TransPorterAni1      = gridPool.Find("TransporterAnim1").gameObject;
		m_TransPorterAni2      = gridPool.Find("TransporterAnim2").gameObject;
		// The animation templates stay hidden until GeneratePortalGameObject finds portals to
		// draw.
		m_TransPorterAni1.gameObject.SetActive(false);
		m_TransPorterAni2.gameObject.SetActive(false);
		m_transporterBottom    = gridPool.Find("TransporterBottom").gameObject;
		m_transporterTop       = gridPool.Find("TransporterTop").gameObject;
		m_transporterLeft      = gridPool.Find("TransporterLeft").gameObject;
		m_transporterRight     = gridPool.Find("TransporterRight").gameObject;
		m_transporterGrid      = gridPool.Find("TransporterGrid").gameObject;
	}
	
	/// <summary>
	/// Scales the templates to the current block size; clones copy the template's localScale, so
	/// this must run before GeneratePortalGameObject.
	/// </summary>
	public void InitLogic(){
		Vector3 scale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);
		m_TransPorterAni1.transform.localScale = scale;
		m_TransPorterAni2.transform.localScale = scale;
		m_transporterBottom.transform.localScale = scale;
		m_transporterTop.transform.localScale = scale;
		m_transporterLeft.transform.localScale = scale;
		m_transporterRight.transform.localScale = scale;
		
		// Destroys side plates left from an earlier stage before the map is rebuilt.
		Clear();
		m_needAutoPortalMove = false;
		m_hasAutoPortal = false;
		
		transporterMap = new bool[GameUtil.BlockCountX,GameUtil.BlockCountY];
		
		foreach( KeyValuePair<int,Portal> keyValuePair in m_blockArea.PlayingStageData.TransporterFromMap){
			// Portal map keys are packed cell numbers; SetTransporterAnim looks them up as x +
			// y*100.
			Position pos = Position.CreatePosition(keyValuePair.Key);
			transporterMap[pos.x,pos.y] = true;
		}
		foreach( KeyValuePair<int,Portal> keyValuePair in m_blockArea.PlayingStageData.TransporterToMap){
			Position pos = Position.CreatePosition(keyValuePair.Key);
			transporterMap[pos.x,pos.y] = true;
		}
	}
	
	/// <summary>
	/// Resets per-stage state; animation layers held by GridSprites are not destroyed here.
	/// </summary>
	public void Clear(){
		m_transporterFramed.Clear();
		for(int i = 0; i < m_transporterSides.Count; i++){
			GameObject.DestroyObject(m_transporterSides[i]);
		}
		m_transporterSides.Clear ();
		
		m_needAutoPortalMove = false;
		m_hasAutoPortal = false;
	}
	
	public void SetFramedLoop(bool b){
		for(int i = 0; i < m_transporterFramed.Count; i++){
			m_transporterFramed[i].bLoop = b;
		}
	}
	
	/// <summary>
	/// Restarts the looping animation on each transporter cell inside the block area bounds (both
	/// ends inclusive) whose portal is not stopped. A stopped ring keeps its frame because bLoop is
	/// left as it was.
	/// </summary>
	public void SetTransporterAnim(){
		for(int i=m_blockArea.BlockXStart;i<=m_blockArea.BlockXEnd;i++){
			for(int j=m_blockArea.BlockYStart;j<=m_blockArea.BlockYEnd;j++){
				GridSprites gs = m_gridBackImage[i,j];
				if(gs==null){
					continue;
				}
				
				Portal portal;
				// Only cells that received a layerTranspoter in GeneratePortalGameObject qualify,
				// so fixed portals are skipped.
				if(gs.layerTranspoter!=null && GameLogic.Singleton.PlayingStageData.TransporterFromMap.TryGetValue(i+j*100, out portal)){
					if(!portal.bStoped){
						gs.transpoterFramedSprite.bLoop = true;
					}
				}
			}	
		}
	}
	
	/// <summary>
	/// Creates every transporter visual for the playing stage. Fixed pairs get start/end effect
	/// prefabs; each moving cell gets a line or corner animation, a background layer and side
	/// plates where the ring jumps. A final pass walks each ring and sets bProcessed flags.
	/// </summary>
	public void GeneratePortalGameObject(){
		StageData stageData = GameLogic.Singleton.PlayingStageData;
		
		if( stageData.PortalToMap.Count > 0 ||
		    stageData.TransporterToMap.Count > 0) 
		{
			UnityEngine.Object portalStart = UnityEngine.Resources.Load("Effects/PortalStart");
			UnityEngine.Object portalEnd   = UnityEngine.Resources.Load("Effects/PortalEnd");
			// Clones inherit the template's active state, so the templates are activated before
			// any cloning.
			m_TransPorterAni1.gameObject.SetActive(true);
			m_TransPorterAni2.gameObject.SetActive(true);
			
			//固定传送门
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.PortalToMap ){
				// Only flag 1 entries are fixed portals; moving transporters are handled by the
				// next loop.
				if( keyValuePair.Value.flag != 1){
					continue;
				}
				
				GridSprites gs = m_gridBackImage[keyValuePair.Value.from.x, keyValuePair.Value.from.y];
				if(gs != null)
				{
					gs.portal = UnityEngine.Object.Instantiate(portalStart) as GameObject;
					gs.portal.transform.parent        = m_gridInstance.transform.parent;
					// y is negated because rows are drawn downward; the start effect sits 0.75
					// block heights below the source cell and the end effect 1.06 heights above
					// the target.
					gs.portal.transform.localPosition = new Vector3(m_blockArea.GetXPos(keyValuePair.Value.from.x),
					                                                           -m_blockArea.GetYPos(keyValuePair.Value.from.x, keyValuePair.Value.from.y)-m_blockArea.CurBlockHeight*0.75f,
					                                                            0);
					gs.portal.transform.localScale    = new UnityEngine.Vector3(1,1,1);
				}
				
				gs = m_gridBackImage[keyValuePair.Value.to.x, keyValuePair.Value.to.y];
				if(gs != null)
				{	
					gs.portal2 = UnityEngine.Object.Instantiate(portalEnd) as GameObject;
					gs.portal2.transform.parent        = m_gridInstance.transform.parent;
					gs.portal2.transform.localPosition = new Vector3(m_blockArea.GetXPos(keyValuePair.Value.to.x),
					                                                            -m_blockArea.GetYPos(keyValuePair.Value.to.x, keyValuePair.Value.to.y)+m_blockArea.CurBlockHeight*1.06f,
					                                                            0);
					gs.portal2.transform.localScale    = new UnityEngine.Vector3(1,1,1);
				}
			}
			
			//移动的传送门
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				// Flag above 1 marks a moving transporter cell whose portal leads to its successor
				// cell.
				if( keyValuePair.Value.flag <= 1){
					continue;
				}
				
				Position currPos  = keyValuePair.Value.from;
				Position toPos    = keyValuePair.Value.to;
				Portal toPortal;
				// The entry whose destination is this cell gives the predecessor; without one,
				// break ends the whole loop and no later cells are drawn.
				if(!stageData.TransporterToMap.TryGetValue(currPos.ToInt(), out toPortal)){
					break;
				}
				Position fromPos = toPortal.from;
				
				// Predecessor and successor on one row or column means a straight piece, e.g. from
				// (2,3) and to (4,3) through (3,3); otherwise, as with from (2,3) and to (3,4), a
				// corner.
				if(fromPos.x==toPos.x || fromPos.y==toPos.y){
					GeneratePortalLine(currPos, fromPos, toPos);
				}
				else{
					GeneratePortalCorner(currPos, fromPos, toPos);
				}
				
				GridSprites gs = m_gridBackImage[currPos.x, currPos.y];
				
				gs.layerTranspoterGrid = new GridSpriteLayer(m_transporterGrid,"TransporterGrid");
				gs.layerTranspoterGrid.transform.parent = m_transporterGrid.transform.parent;
				gs.layerTranspoterGrid.transform.localScale = new Vector3(m_blockArea.BlockScaleX,m_blockArea.BlockScaleY); 
				gs.layerTranspoterGrid.transform.localPosition = new Vector3(
				                                                            m_blockArea.GetXPos(currPos.x),
				                                                            -m_blockArea.GetYPos(currPos.x, currPos.y),
				                                                            0
				);
				// Depth 3 puts the background above the animation layer, which uses depth 2.
				gs.layerTranspoterGrid.depth = 3;
				PowerDownEnum downType = stageData.GetPowerDown(currPos.x,currPos.y);
				// Cells whose power-down is Empty get a separate background sprite.
				if(downType==PowerDownEnum.Empty){
					gs.layerTranspoterGrid.spriteName = "TransportationEmpty";
				}
				else{
					gs.layerTranspoterGrid.spriteName = "TransportationBG";
				}
				
				
				// A plate is added only where one link is an orthogonal neighbour and the other is
				// not, i.e. the ring jumps at this cell. A successor or predecessor found below
				// (y+1) gives a Top plate, one above gives a Bottom plate.
				if(IsNearByBottom(currPos,toPos) && !IsNearBy(currPos,fromPos)){
					GeneratePortalSideTop(currPos,true);
				}
				if(IsNearByBottom(currPos,fromPos) && !IsNearBy(currPos,toPos)){
					GeneratePortalSideTop(currPos,false);
				}
				if(IsNearByTop(currPos,toPos) && !IsNearBy(currPos,fromPos)){
					GeneratePortalSideBottom(currPos,true);
				}
				if(IsNearByTop(currPos,fromPos) && !IsNearBy(currPos,toPos)){
					GeneratePortalSideBottom(currPos,false);	
				}
				
				// A neighbour at x+1 gives a Left plate and one at x-1 a Right plate; here the
				// arrow is reversed when the adjacent link is the predecessor.
				if(IsNearByRight(currPos,toPos) && !IsNearBy(currPos,fromPos)){
					GeneratePortalSideLeft(currPos,false);
				}
				if(IsNearByRight(currPos,fromPos) && !IsNearBy(currPos,toPos)){
					GeneratePortalSideLeft(currPos,true);
				}
				if(IsNearByLeft(currPos,toPos) && !IsNearBy(currPos,fromPos)){
					GeneratePortalSideRight(currPos,false);
				}
				if(IsNearByLeft(currPos,fromPos) && !IsNearBy(currPos,toPos)){
					GeneratePortalSideRight(currPos,true);
				}
				
				m_hasAutoPortal = true;
			}
			
			// Walks each ring from its first key until it closes. Trace: ring A->B->C->A, all
			// adjacent, starting at A. C leads back to A, which sets isClosePortal, and the walk
			// then goes round again, marking A, B and C processed and stopping at C. Later keys in
			// that ring hit bProcessed and stop at once.
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				if( keyValuePair.Value.flag > 1){
					int first = keyValuePair.Key;
					int current   = keyValuePair.Key;
					bool isClosePortal = false;

					while(true){
						Portal portal;												
						if(!stageData.TransporterFromMap.TryGetValue(current, out portal)){
							Position hasProblemPos = Position.CreatePosition(current);
							Debug.LogError("The PortalAuto breaks at "+hasProblemPos.x+","+hasProblemPos.y);
							break;
						}
						if(portal.bProcessed){
							break;
						}
						if(!isClosePortal){
							if(portal.to.ToInt() == first){
								isClosePortal = true;
							}
							// A link longer than one cell is a jump; the walk restarts its closing
							// lap from the jump's destination, so the lap ends on returning there.
							if(Mathf.Abs(portal.from.x - portal.to.x) > 1 || 
							   Mathf.Abs(portal.from.y - portal.to.y) > 1){
								first = portal.to.ToInt();
								isClosePortal = true;
							}
						}
						else{
							portal.bProcessed = true;
							if(portal.to.ToInt() == first){
								isClosePortal = true;
								break;
							}
						}
						
						current = portal.to.ToInt();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// True only for the four orthogonal neighbours; diagonal cells and the same cell return false.
	/// </summary>
	private bool IsNearBy(Position pos1,Position pos2){
		if(pos1.x == pos2.x && Mathf.Abs(pos1.y - pos2.y) == 1){
			return true;
		}
		if(pos1.y == pos2.y && Mathf.Abs(pos1.x - pos2.x) == 1){
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True when left sits at x-1 on the same row; the Right, Top and Bottom checks below test x+1,
	/// y-1 and y+1.
	/// </summary>
	private bool IsNearByLeft(Position cur, Position left){	
		if(cur.y == left.y && cur.x == left.x + 1){
			return true;
		}
		return false;
	}
	
	private bool IsNearByRight(Position cur, Position right){	
		if(cur.y == right.y && cur.x == right.x - 1){
			return true;
		}
		return false;
	}
	
	private bool IsNearByTop(Position cur, Position top){	
		if(cur.x == top.x && cur.y == top.y + 1){
			return true;
		}
		return false;
	}
	
	private bool IsNearByBottom(Position cur, Position bottom){	
		if(cur.x == bottom.x && cur.y == bottom.y - 1){
			return true;
		}
		return false;
	}
	
	//生成传送门隔板
	private void GeneratePortalSideLeft(Position pos, bool reverseArrow){
		GameObject sideObj  = GameObject.Instantiate(m_transporterLeft)as GameObject;
		sideObj.name        = "TransporterSideLeft_"+pos.x+"_"+pos.y;
		sideObj.transform.parent        = m_transporterLeft.transform.parent;
		sideObj.transform.localScale    = m_transporterLeft.transform.localScale;
		sideObj.transform.localPosition = new Vector3(m_blockArea.GetXPos(pos.x), -m_blockArea.GetYPos(pos.x, pos.y), 0);
		m_transporterSides.Add(sideObj);
		
		sideObj.gameObject.SetActive(true);
		if(reverseArrow)
			sideObj.transform.Find("Arrow").localRotation = Quaternion.Euler(new Vector3(0,0,270));
		
		UISprite sprite = sideObj.transform.FindChild<UISprite>("Sprite");
		sprite.flip = UIBasicSprite.Flip.Horizontally;
		
	}
	private void GeneratePortalSideRight(Position pos, bool reverseArrow){
		GameObject sideObj  = GameObject.Instantiate(m_transporterRight)as GameObject;
		sideObj.name        = "TransporterSideRight_"+pos.x+"_"+pos.y;
		sideObj.transform.parent        = m_transporterRight.transform.parent;
		sideObj.transform.localScale    = m_transporterRight.transform.localScale;
		sideObj.transform.localPosition = new Vector3(m_blockArea.GetXPos(pos.x), -m_blockArea.GetYPos(pos.x, pos.y), 0);
		m_transporterSides.Add(sideObj);
		
		sideObj.gameObject.SetActive(true);
		if(reverseArrow){
			// Right plates turn the arrow the opposite way (-270) from Left plates.
			sideObj.transform.Find("Arrow").localRotation = Quaternion.Euler(new Vector3(0,0,-270));
		}
	}
	private void GeneratePortalSideTop(Position pos, bool reverseArrow){
		GameObject sideObj  = GameObject.Instantiate(m_transporterTop)as GameObject;
		sideObj.name        = "TransporterSideTop_"+pos.x+"_"+pos.y;
		sideObj.transform.parent        = m_transporterTop.transform.parent;
		sideObj.transform.localScale    = m_transporterTop.transform.localScale;
		sideObj.transform.localPosition = new Vector3(m_blockArea.GetXPos(pos.x), -m_blockArea.GetYPos(pos.x, pos.y), 0);
		m_transporterSides.Add(sideObj);

		sideObj.gameObject.SetActive(true);
		if(reverseArrow)
			sideObj.transform.Find("Arrow").localRotation = Quaternion.Euler(new Vector3(0,0,180));
		
	}
	private void GeneratePortalSideBottom(Position pos, bool reverseArrow){
		GameObject sideObj  = GameObject.Instantiate(m_transporterBottom)as GameObject;
		sideObj.name        = "TransporterSideBottom_"+pos.x+"_"+pos.y;
		sideObj.transform.parent        = m_transporterBottom.transform.parent;
		sideObj.transform.localScale    = m_transporterBottom.transform.localScale;
		sideObj.transform.localPosition = new Vector3(m_blockArea.GetXPos(pos.x), -m_blockArea.GetYPos(pos.x, pos.y), 0);
		m_transporterSides.Add(sideObj);

		sideObj.gameObject.SetActive(true);
		if(reverseArrow)
			sideObj.transform.Find("Arrow").localRotation = Quaternion.Euler(new Vector3(0,0,180));
	}

	/// <summary>
	/// Builds a corner animation from the second template with the Transportation2_ frame set. The
	/// eight diagonal cases choose rotation and flip from where the predecessor and successor sit.
	/// If either link is a jump (differs in both x and y from this cell), the piece becomes the
	/// straight Transportation1_ set, oriented along the adjacent link.
	/// </summary>
	private void GeneratePortalCorner(Position currPos, Position fromPos, Position toPos){
		GridSprites gs = m_gridBackImage[currPos.x, currPos.y];

		gs.layerTranspoter = GameObject.Instantiate(m_TransPorterAni2.gameObject).GetComponent<UISprite>();
		gs.layerTranspoter.name = "Transporter2_"+currPos.x+"_"+currPos.y;
		gs.layerTranspoter.transform.parent = m_TransPorterAni2.transform.parent;
		gs.layerTranspoter.transform.localScale = m_TransPorterAni2.transform.localScale;
		
		gs.layerTranspoter.transform.localPosition =  new Vector3(m_blockArea.GetXPos(currPos.x),
		                                                         -m_blockArea.GetYPos(currPos.x, currPos.y),
		                                                          0);
		gs.layerTranspoter.depth = 2;
		FramedSprite framedSprite = gs.layerTranspoter.GetComponent<FramedSprite>();
		gs.transpoterFramedSprite = framedSprite;
		framedSprite.prefix = "Transportation2_";
		m_transporterFramed.Add(framedSprite);
		
		// Example: cur (3,3), to (4,3), from (3,4) matches here and turns the piece -270 degrees.
		if(currPos.x+1==toPos.x && currPos.y+1==fromPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
		}
		
		if(currPos.x+1==fromPos.x && currPos.y+1==toPos.y){ 
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			gs.layerTranspoter.flip = UIBasicSprite.Flip.Horizontally;
		}
		
		if(currPos.x-1==fromPos.x && currPos.y+1==toPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
		}
		
		if(currPos.x-1==toPos.x && currPos.y+1==fromPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			gs.layerTranspoter.flip = UIBasicSprite.Flip.Horizontally;
		}
		
		if(currPos.x-1==toPos.x && currPos.y-1==fromPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
		}
		
		if(currPos.x-1==fromPos.x && currPos.y-1==toPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			gs.layerTranspoter.flip = UIBasicSprite.Flip.Horizontally;
		}
		
		if(currPos.x+1==fromPos.x && currPos.y-1==toPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
		}
		
		if(currPos.x+1==toPos.x && currPos.y-1==fromPos.y){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			gs.layerTranspoter.flip = UIBasicSprite.Flip.Horizontally;
		}
		
		
		// Predecessor is not adjacent, so orientation follows the successor: x+1 is 0, x-1 is
		// -180, y+1 is -90, y-1 is -270.
		if(currPos.x!=fromPos.x && currPos.y!=fromPos.y){
			framedSprite.transform.name = "Transporter1_"+currPos.x+"_"+currPos.y;
			framedSprite.prefix = "Transportation1_";
			//modify Z
			if(toPos.x==currPos.x - 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}
			else if(toPos.x==currPos.x + 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else if(toPos.y==currPos.y + 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else if(toPos.y==currPos.y - 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}	
		}		
		else if(currPos.x!=toPos.x && currPos.y!=toPos.y){
			framedSprite.name = "Transporter1_"+currPos.x+"_"+currPos.y;
			framedSprite.prefix = "Transportation1_";
			//modify Z
			if(currPos.x==fromPos.x+1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else if(currPos.x==fromPos.x-1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}
			else if(currPos.y==fromPos.y+1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else if(currPos.y==fromPos.y-1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}	
		}
	}

	/// <summary>
	/// Builds a straight animation from the first template, registers its framed sprite for
	/// looping, and orients it. Art faces +x at 0 degrees, and because rows are drawn at negated y,
	/// -90 points toward y+1. An adjacent successor decides first, then an adjacent predecessor,
	/// then a same-row or same-column fallback.
	/// </summary>
	private void GeneratePortalLine(Position currPos, Position fromPos, Position toPos){
		GridSprites gs = m_gridBackImage[currPos.x, currPos.y];
		gs.layerTranspoter = GameObject.Instantiate(m_TransPorterAni1.gameObject).GetComponent<UISprite>();
		gs.layerTranspoter.name = "Transporter1_"+currPos.x+"_"+currPos.y;
		gs.layerTranspoter.transform.parent = m_TransPorterAni1.transform.parent;
		gs.layerTranspoter.transform.localScale = m_TransPorterAni1.transform.localScale;
		
		gs.layerTranspoter.transform.localPosition =  new Vector3(
		                                                             m_blockArea.GetXPos(currPos.x),
		                                                            -m_blockArea.GetYPos(currPos.x, currPos.y),
		                                                             0
		                                                         );
		gs.layerTranspoter.depth = 2;
		FramedSprite framedSprite = gs.layerTranspoter.GetComponent<FramedSprite>();
		gs.transpoterFramedSprite = framedSprite;
		m_transporterFramed.Add(framedSprite);
		
		// Successor at x+1, e.g. cur (2,5), to (3,5), gives 0 degrees; the next three branches
		// cover x-1, y-1 and y+1.
		if(currPos.x == toPos.x-1){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
		}
		else if(currPos.x == toPos.x+1){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
		}
		else if(currPos.y == toPos.y+1){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
		}
		else if(currPos.y == toPos.y-1){
			gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
		}
		else if(currPos.x!=fromPos.x && currPos.y!=fromPos.y){
			if(toPos.x==currPos.x + 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else if(toPos.x==currPos.x - 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}
			else if(toPos.y==currPos.y + 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else if(toPos.y==currPos.y - 1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}
		}
		else if(currPos.x!=toPos.x && currPos.y!=toPos.y){
			//modify Z
			if(currPos.x==fromPos.x+1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else if(currPos.x==fromPos.x-1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}
			else if(currPos.y==fromPos.y+1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else if(currPos.y==fromPos.y-1){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}
		}
		else if(currPos.x==fromPos.x && currPos.y!=fromPos.y){
			if(currPos.y > fromPos.y){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else{
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}
		}	
		else if(currPos.x!=fromPos.x && currPos.y==fromPos.y){
			if(currPos.x > fromPos.x){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else{
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}
		}
		else if(currPos.x==toPos.x && currPos.y!=toPos.y){
			if(toPos.y > currPos.y){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-90);
			}
			else{
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-270);
			}
		}
		else if(currPos.x!=toPos.x && currPos.y==toPos.y){
			if(currPos.x > toPos.x){
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,0);
			}
			else{
				gs.layerTranspoter.transform.localEulerAngles = new Vector3(0,0,-180);
			}	
		}
	}
	
	/// <summary>
	/// Arms the ring move for OnDropEnd; stages without moving transporters ignore it.
	/// </summary>
	public void SetNeedMove(){
		if(m_hasAutoPortal==true){
			m_needAutoPortalMove = true;
		}
	} 
	
	//下落结束后解析传送门各个小格子的运动
	public void OnDropEnd(){
		// Runs once per armed move: it clears the flag and the previous list before rebuilding.
		if(m_hasAutoPortal==true && m_needAutoPortalMove==true){
			m_needAutoPortalMove = false;
			m_autoMoveList.Clear();
			StageData stageData = GameLogic.Singleton.PlayingStageData;
			
			//重置所有portal
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				if( keyValuePair.Value.flag > 1){
					keyValuePair.Value.bStoped = false;
					keyValuePair.Value.bProcessed = false;
				}
			}
		
			//分析循环的两个portal彼此关联
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				if( keyValuePair.Value.flag > 1){
					int first = keyValuePair.Key;
					int current   = keyValuePair.Key;
					bool isClosePortal = false;
					while(true){
						Portal portal;												
						if(!stageData.TransporterFromMap.TryGetValue(current, out portal)){
							Position hasProblemPos = Position.CreatePosition(current);
							Debug.LogError("The PortalAuto breaks at "+hasProblemPos.x+","+hasProblemPos.y);
							break;
						}
						if(portal.bProcessed){
							break;
						}
						// isClosePortal is always false here, since setting it breaks the loop at
						// once.
						if(!isClosePortal && !stageData.CheckBlockTransporter(portal.to.x,portal.to.y)){
							isClosePortal = true;
							break;
						}
						else{
							portal.bProcessed = true;
							if(portal.to.ToInt() == first){
								break;	
							}
						}
						
						current = portal.to.ToInt();
					}
					
					if(isClosePortal){
						current = first;
						// Walks the ring again from its first key, marking each portal stopped
						// until it returns to the start or a key is missing.
						while(true){
							Portal portal;
							if(!stageData.TransporterFromMap.TryGetValue(current, out portal)){
								Position hasProblemPos = Position.CreatePosition(current);
								Debug.LogError("The PortalAuto breaks at "+hasProblemPos.x+","+hasProblemPos.y);
								break;
							}
							
							//closeFlag
							portal.bStoped = true;
							
							if(portal.to.ToInt() == first){
								break;
							}							
							current = portal.to.ToInt();
						}
					}	
				}
			}
			//重置所有portal
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				if( keyValuePair.Value.flag > 1){
					keyValuePair.Value.bProcessed = false;
				}
			}
			//分析所有传送门的连接状态
			foreach( KeyValuePair<int,Portal> keyValuePair in stageData.TransporterFromMap ){
				// Builds one AutoMoveBlock per portal of every ring that is not stopped. It
				// captures the block, background and HP at the source cell (HP 0 when grid data is
				// null) before anything moves.
				if( keyValuePair.Value.flag > 1 && !keyValuePair.Value.bStoped && !keyValuePair.Value.bProcessed){
					int first = keyValuePair.Key;
					int current   = keyValuePair.Key;
					while(true){
						Portal portal;
						if(!stageData.TransporterFromMap.TryGetValue(current, out portal)){
							Position hasProblemPos = Position.CreatePosition(current);
							Debug.LogError("The PortalAuto breaks at "+hasProblemPos.x+","+hasProblemPos.y);
							break;
						}
						CapBlock block = m_blocks[portal.from.x, portal.from.y];
						GridSprites gridSprite   = m_gridBackImage[portal.from.x, portal.from.y];
						int hp = 0;
						if(m_gridDatas[portal.from.x, portal.from.y] != null)
							hp = m_gridDatas[portal.from.x, portal.from.y].HP;
						AutoMoveBlock autoMoveBlock = new AutoMoveBlock(
							m_blockArea,
							portal,
							block,
							gridSprite,
							hp
						);
						m_autoMoveList.Add(autoMoveBlock);
						portal.bProcessed = true;
						
						if(portal.to.ToInt() == first){
							break;
						}
						current = portal.to.ToInt();
					}
				}
			}
			
			// Start time is stamped only when something moves, so IsAutoProtalMoveEnd stays true
			// for fully blocked turns.
			if(m_autoMoveList.Count>0){
				m_autoMoveStartTime = m_blockArea.GetGameTimeSinceStartUp();
				SetTransporterAnim();			
			}

		}
	}
	
	/// <summary>
	/// True once no move is armed and UpdateDropEnd has reset the start time to 0.
	/// </summary>
	public bool IsAutoProtalMoveEnd(){
		return !m_needAutoPortalMove && m_autoMoveStartTime == 0;
	}
	
	//下落结束开始运动
	public void Update(){
		if(m_autoMoveStartTime > 0.1f && m_blockArea.GetGameTimeSinceStartUp() > m_autoMoveStartTime && !m_blockArea.HasDropingOrEating()){
			float ratio = (m_blockArea.GetGameTimeSinceStartUp() - m_autoMoveStartTime) / CustomConfig.AutoMoveDuration;
			for(int i = 0; i < m_autoMoveList.Count; i++){
				AutoMoveBlock autoMoveBlock = m_autoMoveList[i];
				autoMoveBlock.Update(ratio);
				
				GameLogic.Singleton.RefreshBlockPos(autoMoveBlock.from);
			}
		}
	}

	//掉落结束时最终数值的赋值
	public bool UpdateDropEnd(){
		if(m_autoMoveStartTime > 0.1f && !m_blockArea.HasDropingOrEating() && m_blockArea.GetGameTimeSinceStartUp() - m_autoMoveStartTime > CustomConfig.AutoMoveDuration){
			for(int i=0;i<m_autoMoveList.Count;i++){
				AutoMoveBlock autoMoveBlock = m_autoMoveList[i];
				// Blocks come from the AutoMoveBlock, not m_blocks, so write order does not
				// matter; in a closed ring every source cell is also some entry's destination and
				// is overwritten in this same pass.
				m_blocks[autoMoveBlock.to.x,autoMoveBlock.to.y] = autoMoveBlock.block;
				if(autoMoveBlock.MoveEnd()){
					// Each entry whose MoveEnd returns true adds one to the dropping count.
					GameLogic.Singleton.ChangeDroppingCount(1);
				}
				if(m_gridDatas[autoMoveBlock.to.x, autoMoveBlock.to.y]!=null){
					m_gridDatas[autoMoveBlock.to.x, autoMoveBlock.to.y].HP = autoMoveBlock.HP;
				}

				if(m_gridBackImage[autoMoveBlock.to.x,autoMoveBlock.to.y]!=null){
					m_gridBackImage[autoMoveBlock.to.x,autoMoveBlock.to.y].ResetByAutoMove(autoMoveBlock);
				}

				GameLogic.Singleton.PlayingStageData.SetPowerDown(autoMoveBlock.to.x,autoMoveBlock.to.y,autoMoveBlock.blockEnum);
				if(autoMoveBlock.block!=null){
					autoMoveBlock.block.SetDepthByPosition(autoMoveBlock.to.x,autoMoveBlock.to.y);
				}
			}
			
			m_autoMoveList.Clear();
			// Resetting to 0 stops Update and lets IsAutoProtalMoveEnd report completion.
			m_autoMoveStartTime = 0f;
			
			SetFramedLoop(false);
			return true;
		}
		return false;
	}
}
