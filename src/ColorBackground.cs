/*
 * A PropertyAttribute that holds a category, a material color choice, and spacing and line
 * settings, with the line color red by default; the constructor sets only the category.
 */
using UnityEngine;

public class ColorBackground : PropertyAttribute {
	public enum ColorType {
		None,
		DebugOnly,
		ModelDependent,
		GUI,
		Susla,
	}

	public enum MaterialColor {
		None,
		RED,
		PINK,
		PURPLE,
		DEEP_PURPLE,
		INDIGO,
		BLUE,
		LIGHT_BLUE,
		CYAN,
		TEAL,
		GREEN,
		LIGHT_GREEN,
		LIME,
		YELLOW,
		AMBER,
		ORANGE,
		DEEP_ORANGE,
		BROWN,
		GREY,
		BLUE_GREY
	}
	public MaterialColor materialColor;
	public ColorType type;
	public float spaceHeight;
	public float lineHeight;
	public float lineWidth;

	public Color lineColor = Color.red;

	public ColorBackground(ColorType _type) {
		type = _type;
	}
}
