/*
 * Turns raw touches into movement and button input for a horizontal layout, using start positions
 * kept per finger ID in fillInput. Update runs every frame: it resets the one-frame flags, copies
 * move into lastMove, then handles each touch by phase. The screen is split around its centre into
 * a middle band for vertical swipes and taps, a left side for the jump gesture and a right side
 * for the shoot gesture. Holding a finger still on the left or right half moves sideways. All
 * thresholds are derived from the screen size in InitializeHorizontalInterface, which Start calls
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchControl : MonoBehaviour
{
    // for rect
    private float xLineWidth;

    /// <summary>
    /// Vertical drag of the jump finger, shortened by offset toward zero. Exposed through
    /// yButtonJump as a fraction of screen height.
    /// </summary>
    private float yButtonLineWidth;
	
    // for input
    public Vector2 move = Vector2.zero;
    public Vector2 lastMove = Vector2.zero;
    /// <summary>
    /// True for as long as a finger ID is tracked as the jump finger, while isButtonJump is true
    /// only in the frame the gesture starts.
    /// </summary>
    public bool isJump { get { return (idButtonJump != -1); } }

    public bool isShoot { get { return (idButtonShoot != -1); } }

    /// <summary>
    /// Start position of each finger that is down, keyed by fingerId; entries are removed when the
    /// touch ends or is cancelled.
    /// </summary>
    private Dictionary<int, Vector2> fillInput = new Dictionary<int, Vector2>();
	
    private bool _isButtonJump = false;
    public bool isButtonJump { get { return _isButtonJump; } }

    private bool _isButtonShoot = false;
    private int idButtonShoot = -1;
    public bool isButtonShoot { get { return _isButtonShoot; } }

    private int idButtonJump = -1;

    private float diagonal;
    /// <summary>
    /// With a 1000 px tall screen, a drag of 150 px and an offset of 102, this gives 48 / 1000 =
    /// 0.048.
    /// </summary>
    public float yButtonJump { get { return (yButtonLineWidth / Screen.height); } }

    /// <summary>
    /// Horizontal dead margin in pixels at each screen edge, inside which a held finger does not
    /// move the player.
    /// </summary>
    private float yPosJumpY;

    private float offset;

    public bool isOffsetUp { get { return _isOffsetUp; } }
    private bool _isOffsetUp = false;

    void Start()
    {
        InitializeHorizontalInterface();
    }

    // init control object
    private void InitializeHorizontalInterface()
    {
        // calc for screen width parts Left, Center, Right
        xLineWidth = 1f * (Screen.height / 2.5f);
        diagonal = 1.7f * (Screen.height / 2.5f);
        offset = diagonal * 0.15f;

        // calc for screen height
        if (Screen.dpi == 0)
        {
            yPosJumpY = xLineWidth / 2f;
        }
        else
        {
            float minJumpY = 0.7f / 2.54f;
            float maxJumpY = 2.0f / 2.54f;

            // Ten percent of the screen width in inches, clamped between 0.7 cm and 2 cm and then
            // converted to pixels. A 1920 px screen at 320 dpi is 6 inches wide, giving 0.6 inch
            // and a margin of 192 px.
            yPosJumpY = (Screen.width / Screen.dpi) * 0.1f;
            if (yPosJumpY < minJumpY) {
                yPosJumpY = minJumpY;
            }
            if (yPosJumpY > maxJumpY)
            {
                yPosJumpY = maxJumpY;
            }
            yPosJumpY *= Screen.dpi;
        }


    }

    // turn off display control
    private void DeactivateController()
    {
		gameObject.SetActive(false);
    }

	//process input
	void Update () {
		//Рассчет нажатий на экран
		//Приведение нажатия на экран к изменению локальных полей move.x и move.y
		int countFinger = Input.touchCount;
        // These flags last one frame, so readers see them only in the frame they are raised.
        _isOffsetUp = false;
        _isButtonShoot = false;
        _isButtonJump = false;
        lastMove = move;

        // if no input press on screen then no move
		if (countFinger == 0)
        {
			// With no fingers down, move clears at once. Otherwise move keeps its value across
			// frames and only changes when a touch sets it.
			move = Vector2.zero;
			return;
		}

        for (int i = 0; i < countFinger; ++i)
        {
			Touch touch = Input.GetTouch(i);
			
			// A new touch on a finger ID still held as a button is released first, so a reused ID
			// does not carry old button state.
			if (touch.phase == TouchPhase.Began)
            {
                if (touch.fingerId == idButtonShoot)
                {
                    idButtonShoot = -1;
                }
                if (touch.fingerId == idButtonJump)
                {
                    idButtonJump = -1;
                }

				fillInput[touch.fingerId] = touch.position;
			}
			else if (touch.phase == TouchPhase.Canceled)
            {
                if (touch.fingerId == idButtonShoot)
                {
                    idButtonShoot = -1;
                }
                if (touch.fingerId == idButtonJump)
                {
                    idButtonJump = -1;
                }

                fillInput.Remove(touch.fingerId);
			}
			else if (touch.phase == TouchPhase.Ended)
            {
                // if touch on screen has remainded only offset
                if (touch.fingerId == idButtonShoot)
                {
                    idButtonShoot = -1;
                }
                if (touch.fingerId == idButtonJump)
                {
                    idButtonJump = -1;
                }

                if (fillInput.ContainsKey(touch.fingerId))
                {
                    Vector2 beginpointer = fillInput[touch.fingerId];
					
					// A tap counts only while no movement is held, starts in the centre band and
					// moves less than offset vertically. With a 1920 px wide, 1000 px tall screen,
					// the band runs from 560 to 1360 px.
					if (move == Vector2.zero)
                    {
						if (beginpointer.x > Screen.width / 2 - xLineWidth && beginpointer.x < (Screen.width / 2 + xLineWidth))
                        {
							float deltaJump = Mathf.Abs(touch.position.y - beginpointer.y);
							
							if (deltaJump < offset)
                            {
                                _isOffsetUp = true;
							}
						}
					}

					fillInput.Remove(touch.fingerId);
				}
			}
			else if (touch.phase == TouchPhase.Moved)
            {
				if (fillInput.ContainsKey(touch.fingerId))
                {
					Vector2 beginpointer = fillInput[touch.fingerId];
					Vector2 pointer = touch.position;
					float deltaY = pointer.y - beginpointer.y;

                    // The swipe band reaches 1.5 × xLineWidth from the centre, 360 to 1560 px in
                    // that example. So the shoot and jump branches are only reached by touches
                    // starting beyond those edges.
                    if (beginpointer.x > Screen.width / 2 - 1.5 * xLineWidth && beginpointer.x < (Screen.width / 2 + 1.5 * xLineWidth))
                    {
                        // Drags within offset of the start position do not change move.y.
                        if (deltaY > offset)
                        {
                            move.y = 1.0f;
                        }
                        else if (deltaY < -offset)
                        {
                            move.y = -1.0f;
                        }
                    }
                    else if (beginpointer.x > (Screen.width / 2 + xLineWidth))
                    {
                        // Shoot fires once per finger, in the first Moved frame past offset. Later
                        // moves of the same finger do nothing.
                        if ((idButtonShoot != touch.fingerId))
                        {
                            if (Mathf.Abs(deltaY) > offset)
                            {
                                _isButtonShoot = true;
                                idButtonShoot = touch.fingerId;
                            }
                        }
                    }
                    else if (beginpointer.x < (Screen.width / 2 - xLineWidth))
                    {
                        if (idButtonJump != touch.fingerId)
                        {
                            if (Mathf.Abs(deltaY) > offset)
                            {
                                _isButtonJump = true;
                                idButtonJump = touch.fingerId;
                                // Removing offset makes the reported drag start at the threshold:
                                // a drag of 150 px with offset 102 gives 48.
                                yButtonLineWidth = deltaY;
                                if (yButtonLineWidth > 0)
                                {
                                    yButtonLineWidth -= offset;
                                }
                                else
                                {
                                    yButtonLineWidth += offset;
                                }
                            }
                        }
                        else
                        {
                            // if jump move...

                            yButtonLineWidth = deltaY;
                            if (yButtonLineWidth > 0)
                            {
                                yButtonLineWidth -= offset;
                            }
                            else
                            {
                                yButtonLineWidth += offset;
                            }
                        }
                    }
                }
			}
			else if (touch.phase == TouchPhase.Stationary)
            {
                // A stationary button finger clears all movement.
                if (touch.fingerId == idButtonShoot || touch.fingerId == idButtonJump)
                {
                    move = Vector2.zero;
                }
                else
                {
                    Vector2 pointer = touch.position;
                    // The sideways thresholds use half of xLineWidth: on the 1920 px example, left
                    // below 760 px and right above 1160 px, each only outside the yPosJumpY edge
                    // margin.
                    if ((pointer.x < (Screen.width / 2f - xLineWidth / 2f)))
                    {
                        if (touch.position.x > (yPosJumpY))
                        {
                            move.x = -1.0f;
                        }
                    }
                    else if (pointer.x > (Screen.width / 2f + xLineWidth / 2f))
                    {
                        if ((touch.position.x < (Screen.width - yPosJumpY)))
                        {
                            move.x = 1.0f;
                        }
                    }
                }
            }
		}
	}
}
