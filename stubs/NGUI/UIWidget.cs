// Stand-in for the NGUI UI toolkit's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture), written for this project; not the vendor's code.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
}

public class UIWidget : UIRect
{
	private Color m_color = Color.white;

	private int m_width = 100;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public int depth { get; set; }

	public int width
	{
		get { return m_width; }
		// Keeps any value; NGUI's UIWidget raises a width below its minimum width, 2 for plain
		// widgets.
		set { m_width = value; }
	}
}

public class UILabel : UIWidget
{
	private string m_text = "";

	public string text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}
}

public abstract class UIBasicSprite : UIWidget
{
	private float m_fill_amount = 1f;

	public float fillAmount
	{
		get { return m_fill_amount; }
		set { m_fill_amount = System.Math.Clamp(value, 0f, 1f); }
	}
}

public class UISprite : UIBasicSprite
{
}

public class UITexture : UIBasicSprite
{
	[SerializeField] private Shader m_shader;

	public Texture mainTexture { get; set; }

	public Material material { get; set; }

	public Shader shader
	{
		get { return m_shader; }
		set { m_shader = value; }
	}
}
