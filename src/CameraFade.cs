/*
 * Draws a full-screen tinted overlay through OnGUI and fades it toward a target colour over time.
 * StartFade stores the target and a per-second colour rate. Each repaint adds rate × deltaTime
 * until the alpha gap is smaller than one step, then snaps to the target. The one-pixel texture is
 * rewritten by SetScreenOverlayColor and drawn only while alpha is above zero.
 */
using UnityEngine;

public class CameraFade : MonoBehaviour {

    public Color StartColor = new Color (1, 1, 1, 0);

    public bool IsFading
    {
        get
        {
            return m_CurrentScreenOverlayColor != m_TargetScreenOverlayColor;
        }
    }

    /// <summary>
    /// The setter changes only the field; the texture shows the new colour only after the next
    /// SetScreenOverlayColor call.
    /// </summary>
    public Color CurrentColor
    {
        get
        {
            return m_CurrentScreenOverlayColor;
        }
        set
        {
            m_CurrentScreenOverlayColor = value;
        }
    }

    Texture2D m_FadeTexture;	
    GUIStyle m_BackgroundStyle = new GUIStyle();	

    Color m_CurrentScreenOverlayColor = new Color(0,0,0,0);	
    Color m_TargetScreenOverlayColor = new Color(0,0,0,0);
    Color m_DeltaColor = new Color(0,0,0,0);

    /// <summary>
    /// A GUI.depth of -1000 draws the overlay on top of GUI that uses a higher depth.
    /// </summary>
    int m_FadeGUIDepth = -1000;

    void Awake()
    {	
        m_FadeTexture = new Texture2D( 1, 1 );	
        m_BackgroundStyle.normal.background = m_FadeTexture;	
        m_CurrentScreenOverlayColor = StartColor; 
        SetScreenOverlayColor( m_CurrentScreenOverlayColor );

    }

    void OnGUI()	
    {		
        //see if it is time to lerp to target alpha - no input
        if (Event.current.type == EventType.Repaint && m_CurrentScreenOverlayColor != m_TargetScreenOverlayColor)
        {
            // Only alpha decides the snap. Fading from alpha 0 to 1 over 2 s gives a rate of
            // 0.5/s; at a deltaTime of 0.02 each step is 0.01, and the fade snaps once the gap
            // drops below 0.01.
            if( Mathf.Abs( m_CurrentScreenOverlayColor.a - m_TargetScreenOverlayColor.a ) < Mathf.Abs( m_DeltaColor.a ) * Time.deltaTime )
            {
                m_CurrentScreenOverlayColor = m_TargetScreenOverlayColor;
                SetScreenOverlayColor( m_CurrentScreenOverlayColor );
                m_DeltaColor = new Color(0,0,0,0);
            }
            else
            {
             SetScreenOverlayColor( m_CurrentScreenOverlayColor + m_DeltaColor * Time.deltaTime );
            }

        }

        if ( m_CurrentScreenOverlayColor.a > 0 )
        {
            GUI.depth = m_FadeGUIDepth;	
            // The rectangle extends 10 pixels past the left and top edges so the overlay leaves no
            // gap there.
            GUI.Label( new Rect(-10, -10, Screen.width+10, Screen.height+10 ), m_FadeTexture, m_BackgroundStyle ); //add padding
        }	
    }		

    public void SetScreenOverlayColor( Color newScreenOverlayColor )	
    {		
        m_CurrentScreenOverlayColor = newScreenOverlayColor;		
        m_FadeTexture.SetPixel( 0, 0, m_CurrentScreenOverlayColor );		
        m_FadeTexture.Apply();	
    }	

    public void StartFade( Color newScreenOverlayColor, float fadeDuration )	
    {
        //unity doesnt provide a good ratio function for color timing, so generate a delta
        if (fadeDuration <= 0)
        {
            m_TargetScreenOverlayColor = newScreenOverlayColor;
            SetScreenOverlayColor( newScreenOverlayColor );
        }
        else
        {
            m_TargetScreenOverlayColor = newScreenOverlayColor;
            // The rate is measured from the colour at call time, so a new StartFade during a fade
            // restarts from wherever the overlay is.
            m_DeltaColor = ( m_TargetScreenOverlayColor - m_CurrentScreenOverlayColor ) / fadeDuration;
        }
    }
}
