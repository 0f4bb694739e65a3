// Stands in for Daikon Forge GUI: the enums of the library, as the project held them.
using System;

public enum dfMarkupTextDecoration
{
	None,
	Underline,
	Overline,
	LineThrough
}

public enum dfMarkupTokenType
{
	Invalid,
	Text,
	Whitespace,
	Newline,
	StartTag,
	EndTag
}

public enum dfMarkupVerticalAlign
{
	Baseline,
	Top,
	Middle,
	Bottom,
	None
}

public enum dfMobileKeyboardTrigger
{
	Manual,
	ShowOnFocus,
	ShowOnClick
}

/// <summary>
/// Flags: values are powers of two and combine, e.g. Left | Right is 3.
/// </summary>
[Flags]
public enum dfMouseButtons
{
	None = 0,
	Left = 1,
	Right = 2,
	Middle = 4
}

public enum dfPlayDirection
{
	Forward,
	Reverse
}

public enum dfProgressFillMode
{
	Stretch,
	Fill
}

/// <summary>
/// FlipHorizontal | FlipVertical is 3 and flips both ways.
/// </summary>
[Flags]
public enum dfSpriteFlip
{
	None = 0,
	FlipHorizontal = 1,
	FlipVertical = 2
}

public enum dfTextScaleMode
{
	None,
	ControlSize,
	ScreenResolution
}

public enum dfTweenLoopType
{
	Once,
	Loop,
	PingPong
}

public enum dfVerticalAlignment
{
	Top,
	Middle,
	Bottom
}
