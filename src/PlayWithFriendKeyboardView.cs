/*
 * Collects a three-character room code typed on an on-screen keypad and joins the Photon room with
 * that name once the code is complete. InputCharacter and Clear change the code only through the
 * Code setter. That setter mirrors the code into three single-character labels and starts the join
 * when the length reaches codeMaxCharacters. imWaitingForJoin blocks further input from the join
 * request until Photon reports success or failure. On success the waiting view is presented.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon;
using TMPro;

public class PlayWithFriendKeyboardView : PunBehaviour, IView
{
    [SerializeField]
    private string viewID = "PlayWithFriendKeyboardView";
    [SerializeField]
    private bool isInitialView = true;
    [SerializeField]
    private bool isPresented = false;

    public Animation m_Animation;

    public TextMeshProUGUI codeText;

    public TextMeshProUGUI one;
    public TextMeshProUGUI two;
    public TextMeshProUGUI three;

    public int codeMaxCharacters = 3;
    public bool imWaitingForJoin = false;
    public string code = string.Empty;

    #region IView
    public string ViewID
    {
        get
        {
            return viewID;
        }
    }

    public bool IsPresented
    {
        get
        {
            return isPresented;
        }
    }
    public bool IsInitialView
    {
        get
        {
            return isInitialView;
        }
    }
    public void Present()
    {
        if (IsPresented == false)
        {
            m_Animation.Play("ViewPresent");
        }
    }

    public void Close()
    {
        if (IsPresented == true)
        {
            m_Animation.Play("ViewClose");
        }

        isPresented = false;
    }

    public void OnPresented()
    {
        isPresented = true;

        imWaitingForJoin = false;
        // The code and the waiting flag are cleared on every presentation, so each visit starts
        // with empty cells.
        Code = string.Empty;

        PhotonNetwork.JoinLobby(PhotonManager.CustomLobby());
    }

    public void OnPresent()
    {
        this.gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        this.gameObject.SetActive(false);
    }

    #endregion


    public string Code
    {
        get
        {
            return code;
        }
        set
        {
            // A value longer than the limit clears the code instead of being cut. For example,
            // after a failed join leaves 127 in place, typing 5 gives 1275, which empties all
            // three cells and drops the 5.
            if (value.Length > codeMaxCharacters)
            {
                code = string.Empty;
                one.text = two.text = three.text = string.Empty;
                return;
            }

            if (value.Length == codeMaxCharacters)
            {
                code = value;
                CodeEntered();

                // The cells are written at fixed indices 0 to 2, so this branch expects
                // codeMaxCharacters to be 3.
                one.text = code[0].ToString();
                two.text = code[1].ToString();
                three.text = code[2].ToString();

                return;
            }

            code = value;

            one.text = code.Length >= 1 ? code[0].ToString() : string.Empty;
            two.text = code.Length >= 2 ? code[1].ToString() : string.Empty;
            three.text = code.Length >= 3 ? code[2].ToString() : string.Empty;
        }
    }

    private void CodeEntered()
    {
        imWaitingForJoin = true;
        PhotonNetwork.JoinRoom(Code);
    }


    #region UI Buttons

    public void Init()
    {

    }

    public void InputCharacter(string inputSymbol)
    {
        if (imWaitingForJoin == false)
        {
            Code += inputSymbol;
        }
    }

    public void Clear()
    {
        if (!string.IsNullOrEmpty(Code))
        {
            // Removes only the last character. The shorter code goes back through the setter, so
            // the cells update without starting a join.
            Code = Code.Remove(Code.Length - 1);
        }
    }

    #endregion

    #region Photon Callbacks
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        imWaitingForJoin = false;
    }

    public override void OnJoinedRoom()
    {
        // Both friend views override this callback, and the IsPresented check lets only the
        // visible one react.
        if (IsPresented == false) return;

        imWaitingForJoin = false;

        Singleton<ViewsManager>.Instance.PresentView("WaitingForGameView");
    }

    #endregion
}
