// Stands in for Daikon Forge GUI's concrete controls: dfButton, dfLabel, dfPanel, dfScrollPanel,
// dfSprite, dfRadialSprite, dfTextureSprite, dfProgressBar, dfCheckbox and dfTextbox, with the
// properties and events the game uses. Host side: DoClick() on a checkbox toggles it; setting a
// textbox's Text raises TextChanged as typing does.
using UnityEngine;

public class dfButton : dfControl
{
    public string Text { get; set; }

    public Color32 NormalBackgroundColor { get; set; }
}

public class dfLabel : dfControl
{
    public string Text { get; set; }
}

public class dfPanel : dfControl
{
}

public class dfScrollPanel : dfControl
{
}

public class dfSprite : dfControl
{
    private float _fillAmount = 1f;

    public string SpriteName { get; set; }

    public float FillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
}

public class dfRadialSprite : dfSprite
{
}

public class dfTextureSprite : dfControl
{
    public Texture Texture { get; set; }
}

public class dfProgressBar : dfControl
{
    private float _minValue;
    private float _maxValue = 1f;
    private float _value;

    public float MinValue { get { return _minValue; } set { _minValue = value; Value = _value; } }

    public float MaxValue { get { return _maxValue; } set { _maxValue = value; Value = _value; } }

    /// <summary>Kept within MinValue..MaxValue.</summary>
    public float Value { get { return _value; } set { _value = Mathf.Max(_minValue, Mathf.Min(_maxValue, value)); } }
}

public class dfCheckbox : dfControl
{
    private bool _isChecked;

    public event PropertyChangedEventHandler<bool> CheckChanged;

    public bool IsChecked
    {
        get { return _isChecked; }
        set
        {
            if (value == _isChecked)
            {
                return;
            }
            _isChecked = value;
            if (CheckChanged != null)
            {
                CheckChanged(this, value);
            }
        }
    }

    public override void OnClick(dfMouseEventArgs args)
    {
        IsChecked = !IsChecked;
        base.OnClick(args);
    }
}

public class dfTextbox : dfControl
{
    private string _text = string.Empty;

    public event PropertyChangedEventHandler<string> TextChanged;

    public string Text
    {
        get { return _text; }
        set
        {
            value = value ?? string.Empty;
            if (value == _text)
            {
                return;
            }
            _text = value;
            if (TextChanged != null)
            {
                TextChanged(this, value);
            }
        }
    }
}
