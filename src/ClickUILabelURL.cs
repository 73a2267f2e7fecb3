/*
 * Makes the [url] links in a label's text clickable and opens the clicked link. SetURLCollider
 * wraps the text into lines and walks them, keeping urlResultTag set while a link is open across
 * lines. It measures x positions by putting prefixes into the label and reading printedSize, and
 * adds one BoxCollider per link segment on each line. It then restyles the text. OnClick needs
 * m_label, which only SetURLCollider assigns.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClickUILabelURL : MonoBehaviour {
	class TextColliderParam 
	{
		public float Left = 0.0f;
		public float Right = 0.0f;
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		public float OffsetY = 0.0f;
		public float Height = 0.0f;

		/// <summary>
		/// Turns the Left/Right edges and the top OffsetY into a box; for example, Left -250 and
		/// Right -150 give size.x 100 and center.x -200, with center.y half a line below OffsetY.
		/// </summary>
		public void CalcParam()
		{
			size.x = Mathf.Abs(Right-Left);
			size.y = Height;

			center.x =Left + (Right - Left) * 0.5f;
			center.y = OffsetY -  size.y * 0.5f;
		}
	}

	float m_LineHeight = 0;
	UILabel m_label = null;
	float m_LineWith = 500;
	List<TextColliderParam> m_ColliderParamList  = new List<TextColliderParam>();

	public void SetURLCollider()
	{
		m_label = gameObject.GetComponent<UILabel>();

		if (m_label == null)
		{
			return;
		}

		m_LineWith = m_label.width;

		// Removes the colliders from earlier calls so that boxes do not pile up.
		BoxCollider[] _Colliders = gameObject.GetComponents<BoxCollider>();
		foreach(BoxCollider collider in _Colliders)
		{
			Destroy(collider);
		}

		
		string str = m_label.text;
		// With a single character in the label, printedSize.y is the height of one line.
		m_label.text = "A";

		
		m_LineHeight = m_label.printedSize.y;

		//分片
		List<string> strSplitList = new List<string>();
		string wrappedText = string.Empty;
		m_label.Wrap(str, out wrappedText);
		if (!string.IsNullOrEmpty(wrappedText))
		{
			wrappedText = wrappedText.Replace("\r\n", "\n" );
			string[] liner = wrappedText.Split(new char[] { '\n' });
			
			for (int i = 0; i < liner.Length; i++)
			{
				if(i+1 < liner.Length)
				{
					// Puts back the line break that Split removed, so that full, which is built
					// from these pieces, measures with the same number of lines.
					liner[i] += "\n";
				}
				strSplitList.Add(liner[i]);
			}
		}

		//分段
		string full = string.Empty;
		string str2 = string.Empty;
		string str3 = string.Empty;
		TextColliderParam param = null;
		bool urlResultTag = false;
		for (int i = 0; i < strSplitList.Count; i++)
		{
			str3 = string.Empty;
			str2 = strSplitList[i];
			while (!string.IsNullOrEmpty(str2))
			{
				var sTagIndex = str2.IndexOf("[url");
				var eTagIndex = str2.IndexOf("[/url]");
				
				if (eTagIndex != -1 && urlResultTag)
				{
					//生成碰撞体
					if(param == null)
					{
						param = new TextColliderParam();
						m_label.text = string.Empty;
						// The width of empty text, shifted by half the label width, gives the x of
						// the line start measured from the label's middle.
						param.Left = m_label.printedSize.x - m_LineWith * 0.5f;
						param.Height = m_LineHeight;
						m_label.text = full;
						
						// Subtracting the printed height of the earlier lines gives this line's
						// top; two earlier lines of 20 give 20 - 40 = -20.
						param.OffsetY = m_LineHeight - m_label.printedSize.y;
					}
					
					if(eTagIndex >= 0)
					{
						str3 += str2.Substring(0, eTagIndex + 6);
						str2 = str2.Remove(0, eTagIndex+6);
					}
					
					
					m_label.text = str3;
					param.Right = m_label.printedSize.x - m_LineWith * 0.5f;
					
					param.CalcParam();
					
					m_ColliderParamList.Add(param);
					urlResultTag = false;

					param  = null;
				}
				else if (sTagIndex != -1 && !urlResultTag)
				{
					param = new TextColliderParam();
					param.Height = m_LineHeight;

					m_label.text = full;
					
					param.OffsetY = m_LineHeight - m_label.printedSize.y;
					if (sTagIndex != 0)
					{
						str3 += str2.Substring(0, sTagIndex);
						str2 = str2.Remove(0, sTagIndex);
					}
					
					m_label.text = str3;
					
					param.Left = m_label.printedSize.x - m_LineWith * 0.5f;
					
					
					
					// Moves past "[url" so that the same start tag is not found again in this
					// pass.
					str3 += str2.Substring(0, 4); // [url
					str2 = str2.Remove(0, 4); // [url
					urlResultTag = true;
				}
				else
				{
					
					if (urlResultTag)
					{
						str3 += str2.Substring(0);
						str2 = string.Empty;
						
						if(param == null)
						{
							param = new TextColliderParam();
							m_label.text = string.Empty;
							param.Left = m_label.printedSize.x - m_LineWith * 0.5f;
							
							param.Height = m_LineHeight;
							
							m_label.text = full;
							// An open link that runs on past the line end gets a box from this
							// line's start to its end.
							param.OffsetY = -m_label.printedSize.y;
						}
						else 
						{
							str3 += "[/url]";
						}
						
						m_label.text = str3;
						param.Right = m_label.printedSize.x - m_LineWith * 0.5f;
						param.CalcParam();
						m_ColliderParamList.Add(param);
						
						param  = null;
					}
					else
					{
						str3 += str2.Substring(0);
						str2 = string.Empty;
					}
				}
			}
			
			full += strSplitList[i];
		}

		foreach (TextColliderParam param1 in m_ColliderParamList)
		{
			BoxCollider collider = gameObject.AddComponent<BoxCollider>();
			collider.center = param1.center;
			collider.size = param1.size;
		}

		// Colours the text and underlines each link; the [url] tags stay in so that
		// GetUrlAtPosition can find them.
		full = "[602815]"+full;
		full = full.Replace("[url=", "[0000ff][u][url=");
		full = full.Replace("[/url]", "[/url][/u][-]");
		m_label.color = Color.white;
		m_label.text = full;
	}

	void OnClick() {
		if (m_label == null)
		{
			return;
		}
		
		// Finds the link under the last touch or click position.
		var url = m_label.GetUrlAtPosition(UICamera.lastWorldPosition);
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}
}
