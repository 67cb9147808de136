/*
 * Only carries an integer depth value set on the component.
 */
using UnityEngine;

// 静态单位
namespace TiledMap
{
	public class StaticUnit : MonoBehaviour 
	{
		public int depth;// 位置深度值
	}
}
