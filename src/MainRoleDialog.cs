/*
 * Shows a speech bubble for a role. SetDialog picks one of three bubble sizes by text length and
 * language, and Update keeps the bubble on the role while clamping it inside the screen. Start
 * builds textTrans from the labels' parents, so it must run before SetDialog. SetDialog sets the
 * bubble width that Update clamps with.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainRoleDialog : MonoBehaviour {
	public Transform roleTransform;
	
	public Transform[] textTrans;
	public Text[] labelTypes;
	
	public float screenX;
	public float screenY;
	
	/// <summary>
	/// Width of each bubble's "BG" child, indexed like labelTypes; curDialogLength holds the width
	/// of the bubble now shown.
	/// </summary>
	private float[] dialogLength;
	private float curDialogLength;
	
	/// <summary>
	/// Vertical offset of the BG centre from this object, and half the BG height; both keep the
	/// values of the last label type scanned in SetDialog.
	/// </summary>
	private float yOffset;
	private float bgHalfHeight;
	private void Start()
	{
		textTrans = new Transform[labelTypes.Length];
		for (int i = 0; i < labelTypes.Length; i ++)
		{
			textTrans[i] = labelTypes[i].transform.parent;
		}
	}
	
	public void SetDialog(string dialog)
	{
		// Every bubble is hidden first, so only the one chosen below stays visible; the branches
		// use indexes 0 to 2, so labelTypes needs at least three entries.
		dialogLength = new float[labelTypes.Length];
		for (int i = 0; i < labelTypes.Length; i ++)
		{
			RectTransform DialogBg = textTrans[i].FindChild<RectTransform>("BG");
			dialogLength[i] = DialogBg.rect.width;
			
			textTrans[i].gameObject.SetActive(false);
			yOffset = DialogBg.transform.parent.localPosition.y + DialogBg.transform.localPosition.y; 
			bgHalfHeight = DialogBg.rect.height / 2;
		}
		
		if (GameEnviroment.Instance.CurLanguage == Language.Chinese || GameEnviroment.Instance.CurLanguage == Language.ChineseTraditional)
		{
			if (dialog.Length < 6)
			{
				textTrans[0].gameObject.SetActive(true);
				labelTypes[0].text = dialog;
				curDialogLength = dialogLength[0];
			}
			else if (dialog.Length < 10)
			{
				textTrans[1].gameObject.SetActive(true);
				labelTypes[1].text = dialog;
				curDialogLength = dialogLength[1];
			}
			else
			{
				textTrans[2].gameObject.SetActive(true);
				labelTypes[2].text = dialog;
				curDialogLength = dialogLength[2];
			}
		}
		else
		{
			// Example: an 11-character dialog is not under 10 but is under 19, so bubble 1 is
			// shown; in Chinese the same length would pick bubble 2.
			if (dialog.Length < 10)
			{
				textTrans[0].gameObject.SetActive(true);
				labelTypes[0].text = dialog;
				curDialogLength = dialogLength[0];
			}
			else if (dialog.Length < 19)
			{
				textTrans[1].gameObject.SetActive(true);
				labelTypes[1].text = dialog;
				curDialogLength = dialogLength[1];
			}
			else
			{
				textTrans[2].gameObject.SetActive(true);
				labelTypes[2].text = dialog;
				curDialogLength = dialogLength[2];
			}
		}
	}
	
	private void Update()
	{
		transform.position = roleTransform.position;
		
		float scale;
		scale = MapGlobal.MapTerrain.transform.localScale.x;
		Vector3 terrainPos = MapGlobal.MapTerrain.transform.localPosition;
		
		// Adding the terrain offset, divided by the terrain scale, gives a position relative to
		// the screen centre; the offset is subtracted again when writing back.
		Vector3 screenPos = transform.localPosition + terrainPos / scale;
		float posX = screenPos.x;
		float posY = screenPos.y;
		
		float width = CastleApplication.Singleton.Width / 2 / scale;
		float height = CastleApplication.Singleton.Height / 2 / scale;
		
		float bgWidth = curDialogLength;
		
		// The bubble's left edge is posX and it extends right by bgWidth. Example: Width 1280 and
		// scale 2 give width 320, so posX is kept between -320 and 320 - bgWidth.
		if (posX < -width)
			posX = -width;
		
		if (posX + bgWidth > width)
			posX = -bgWidth + width;
		
		float bgHeight = bgHalfHeight;
		
		// The bubble centre sits at posY + yOffset, so its top and bottom are kept within plus or
		// minus height.
		if (posY + yOffset - bgHeight < -height)
			posY = -yOffset + bgHeight - height;
		
		if (posY + yOffset + bgHeight > height)
			posY = -yOffset - bgHeight + height;

		transform.localPosition = new Vector3(posX - terrainPos.x / scale, posY - terrainPos.y / scale, 0);
	}
}
