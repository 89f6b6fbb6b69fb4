/*
 * Shows the player's place in the login queue while that place is positive and hides the dialog
 * otherwise. Leaving the queue is passed to the login screen's back handler.
 */
using UnityEngine;


public class LoginQueueDialog : MonoBehaviour
{
    public UILabel PositionLabel;

    public void OnLoginQueueUpdate( int _position, int _size )
    {
        if (_position > 0)
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive( true );
            }
            // For position 3 of 10 this reads "Position: 3 / 10".
            PositionLabel.text = "Position: " + _position + " / " + _size;
        }
        else
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive( false );
            }
        }

    }
    public void OnLeaveQueueClicked( GameObject _go )
    {
        LoginUI loginUI = FindObjectOfType<LoginUI>();
        loginUI.OnBackClicked( _go );

    }


}
