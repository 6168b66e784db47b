/*
 * Drives one card of a Klondike solitaire table in a Unity XR scene: grabbing, dragging, dropping
 * onto a valid target, flipping and undoing. Static fields work as a shared board: the held card
 * publishes its number, suit and color, and every other card's Update compares them with its own
 * values. A card that fits highlights itself and writes itself into theplace with placeable set.
 * On release OnMouseUpVR reparents the card to that target, animates it there with MoveCard, and
 * DelayedCheck opens a short window in which base piles are tidied. Before each move every card
 * pushes a snapshot onto its own stacks through SavePosition; UndoMove pops the snapshots back,
 * and PopAllPiles discards one when a drag places nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit;

[Serializable]
public class ControlCardKlondike : MonoBehaviour {
    public AudioClip flip;
    public AudioClip fly;
    public AudioClip[] drops;
    /// <summary>
    /// Tint for both materials of a card or base that is currently a valid drop target; Update sets
    /// white again once it no longer matches.
    /// </summary>
    public Color gris;
    private Vector3 screenSpace;
    private Vector3 offset;
    /// <summary>
    /// Pose captured at grab time, so a release with no valid target can send the card back.
    /// </summary>
    private Vector3 originalyposition;
    private Quaternion originalrotation;
    /// <summary>
    /// grabbed is per card; the static grabbing is true while any card is held, and it blocks undo,
    /// deal clicks and TryAutoPlay.
    /// </summary>
    public bool grabbed;
    public static bool grabbing;
    public int mynumber;
    public int mysuite;
    public int mycolor;
    /// <summary>
    /// Marks the top card of a pile; only such cards can be grabbed, flipped or receive another
    /// card.
    /// </summary>
    public bool thelast;
    public bool flipable;
    public bool thebase;
    public bool playing;
    public bool helper;
    public Transform cardsRoot;
    /// <summary>
    /// Values of the held card, all reset to 0 on release; every card's Update reads thenumber != 0
    /// as "a drag is in progress".
    /// </summary>
    public static int thenumber;
    public static int thesuite;
    public static int thecolor;
    public static Transform thecard;
    /// <summary>
    /// Written by whichever card last matched in Update; a card clears placeable only when theplace
    /// is itself, so it never erases another card's match.
    /// </summary>
    public static bool placeable;
    public static Transform theplace;
    /// <summary>
    /// Subtracted from the target's z on drop: 1 when stacking on a tableau card, 0 on a base.
    /// </summary>
    public static int placeoffset;
    private bool checksons;
    private bool checkparents;
    /// <summary>
    /// True when the matched target is a base whose mycolor is not 3; the dropped card then becomes
    /// a base itself.
    /// </summary>
    public static bool mainbaseplace;
    private bool doubleclicked;
    /// <summary>
    /// Reach within which a base accepts a matching card. It is 2 normally, set to 200 by a
    /// double-click or TryAutoPlay so any matching base accepts, and reset to 2 on release.
    /// </summary>
    public static float placerange;
    /// <summary>
    /// Undo history, one entry per recorded move. SavePosition pushes all ten together; UndoMove
    /// and PopAllPiles pop them together, so all must stay at the same depth. Values are boxed and
    /// cast back on pop.
    /// </summary>
    Stack<object> positions;
    Stack<object> rotations;
    Stack<object> parents;
    Stack<object> flipables;
    Stack<object> thelasts;
    Stack<object> thebases;
    Stack<object> helpers;
    Stack<object> players;
    Stack<object> layers;
    Stack<object> kinematics;
    float doubleclickTime = 0.5f; //Double-click speed window.
    /// <summary>
    /// Starting far in the past keeps the first click from ever landing inside the double-click
    /// window.
    /// </summary>
    float clickTime = -999; //Counter for timing the double-clicks.
    /// <summary>
    /// While true, SavePosition records nothing.
    /// </summary>
    bool donotsave;
    public static Transform lastclicked;
    /// <summary>
    /// Set between the two phases of UndoMove, so Update does not mark this card as last while it
    /// sits detached with no children.
    /// </summary>
    bool bypasslast;
    /// <summary>
    /// True from the end of an animated move or flip until the first collision with a body other
    /// than its own stack. That collision plays the drop sound and freezes the card.
    /// </summary>
    private bool droping;
    /// <summary>
    /// Window opened by DelayedCheck, during which Update tidies base piles.
    /// </summary>
    public static bool checklenght;
    /// <summary>
    /// Counts DelayedCheck runs, so only the newest one closes the window.
    /// </summary>
    static int checkcount;
    XRSimpleInteractable xRSimple;

    /// <summary>
    /// Each card's Start writes the same defaults into the shared statics, so they are reset
    /// whenever a card starts.
    /// </summary>
    void Start() {
        xRSimple = GetComponent<XRSimpleInteractable>();
        grabbing = false;
        thenumber = 0;
        thesuite = 0;
        thecolor = 0;
        placeoffset = 1;
        checksons = true;
        checkparents = false;
        mainbaseplace = false;
        placerange = 2.0f;
        positions = new Stack<object>();
        rotations = new Stack<object>();
        parents = new Stack<object>();
        flipables = new Stack<object>();
        thelasts = new Stack<object>();
        thebases = new Stack<object>();
        helpers = new Stack<object>();
        players = new Stack<object>();
        layers = new Stack<object>();
        kinematics = new Stack<object>();
        donotsave = false;
        bypasslast = false;
        droping = false;
        checklenght = false;
    }

    void Update() {
        int tempselect = UISettings.selectionSet;
        // Defaults to 10 so the distance tests (below 2 or below placerange) fail while nothing is
        // held.
        float distance = 10.0f;
        // Cleared when the held card carries cards on top of it. For example, a held 5 with a 4 on
        // it has childCount 1, so no base accepts it unless placerange lets any base match.
        bool donotflatten = true;

        if (GameController.animating == false) {
            if (thenumber != 0) {
                distance = (thecard.position - transform.position).magnitude;
                if (thecard.childCount > 0) donotflatten = false;
            }
            // Tableau test. If this top card is an 8 of color 1 with nothing on it, a held 7 of
            // color 2 within 2 units makes it the target.
            if (thelast && !thebase && !helper) {
                if (thenumber != 0 && thenumber == (mynumber - 1) && thecolor != mycolor && distance < 2 && transform.childCount == 0) {
                    GetComponent<Renderer>().materials[1].color = gris;
                    placeable = true;
                    theplace = transform;
                    placeoffset = 1;
                    mainbaseplace = false;
                }
                else {
                    GetComponent<Renderer>().materials[1].color = Color.white;
                    if (theplace == transform) placeable = false;
                }
            }

            if (thebase) {
                // A base accepts the next card of its suit (mynumber + 1) held alone within
                // placerange. A base with mycolor 3 also accepts a 13 within 2 units when it is
                // empty. Because a dropped card becomes a base itself, the next card compares
                // against that new top card.
                if (thenumber != 0 && ((thesuite == mysuite && thenumber == mynumber + 1 && distance < placerange && donotflatten) || (mycolor == 3 && thenumber == 13 && thelast && distance < 2))) {
                    GetComponent<Renderer>().materials[0].color = gris;
                    GetComponent<Renderer>().materials[1].color = gris;
                    placeable = true;
                    theplace = transform;
                    placeoffset = 0;

                    if (mycolor != 3) {
                        mainbaseplace = true;
                    }
                    else {
                        mainbaseplace = false;
                    }
                }
                else {
                    GetComponent<Renderer>().materials[0].color = Color.white;
                    GetComponent<Renderer>().materials[1].color = Color.white;
                    if (theplace == transform) placeable = false;
                }
            }
            // A face-up card in play with nothing on it is top of its pile, except mid-undo.
            if (playing && bypasslast == false && transform.childCount == 0) thelast = true;
            if (thebase) {
                if (transform.childCount == 0) {
                    thelast = true;
                }
                else {
                    thelast = false;
                }
            }


            // When this top card sits on a face-up card of the other color that is one higher, the
            // parent is also marked last. The parent can then be grabbed and carries this card
            // along as its child.
            if (thelast == true && playing && !thebase && !helper && transform.parent && transform.parent.name == "Card Klondike(Clone)") {
                ControlCardKlondike boscript = (ControlCardKlondike)transform.parent.GetComponent(typeof(ControlCardKlondike));
                if (boscript.mycolor != mycolor && boscript.mynumber == mynumber + 1 && boscript.flipable == false) {
                    boscript.thelast = true;
                }
            }

            // Undo runs on double tap, U, or Ctrl/Cmd+Z, only in the "Game" scene with no card
            // held, no deal running and the game unfinished. Every card's Update sees the key in
            // the same frame, so every card starts its own UndoMove and pops its own snapshot.
            if (CreateCardsKlondike.finished == false && Application.loadedLevelName == "Game" && grabbing == false && CreateCardsKlondike.dealing == false) {
                if (CameraControl.doubletap == true || Input.GetKeyUp("u") || ((Input.GetKeyUp("z")) && (Input.GetKey("left cmd") || Input.GetKey("right cmd") || Input.GetKey("left ctrl") || Input.GetKey("right ctrl")))) {
                    StartCoroutine(UndoMove());
                }
            }

        }


        if (checklenght) {
            if (thenumber == 0 && GameController.animating == false && droping == false) {
                if (thebase) {
                    // For a base with mycolor 3, the code finds the smallest world z and the
                    // highest local y among the stacked cards. It aligns all of them to that y and
                    // shifts them 0.01 in z each frame until the nearest lies between 9 and 9.5.
                    // For example, with closer at 8.7, the stack moves +0.01 per frame for 30
                    // frames.
                    if (mycolor == 3) {
                        Component[] children = GetComponentsInChildren(typeof(Transform));
                        float closer = 15.0f;
                        float higher = -5.0f;
                        foreach (Transform child in children) {
                            if (child.parent && child.parent.name == "Card Klondike(Clone)" && child.position.z < closer) {
                                closer = child.position.z;
                            }
                            if (child.parent && child.parent.name == "Card Klondike(Clone)" && child.localPosition.y > higher) {
                                higher = child.localPosition.y;
                            }
                        }
                        if (closer < 9.0f) {
                            foreach (Transform child in children) {
                                if (child.parent && child.parent.name == "Card Klondike(Clone)") {
                                    child.localPosition = new Vector3(child.localPosition.x, higher, child.localPosition.z);
                                    child.position = new Vector3(child.position.x, child.position.y, child.position.z + 0.01f);
                                }
                            }
                        }
                        if (closer > 9.5f) {
                            foreach (Transform child in children) {
                                if (child.parent && child.parent.name == "Card Klondike(Clone)") {
                                    child.localPosition = new Vector3(child.localPosition.x, higher, child.localPosition.z);
                                    child.position = new Vector3(child.position.x, child.position.y, child.position.z - 0.01f);
                                    // Local y is never allowed below -0.833 while the stack shifts
                                    // back.
                                    if (child.localPosition.y < -0.833f) {
                                        child.localPosition = new Vector3(child.localPosition.x, -0.833f, child.localPosition.z);
                                    }
                                }
                            }
                        }
                        // Everything on the pile except its top card is made kinematic, so only
                        // the top card responds to physics.
                        if (children.Length > 1) {
                            Component[] childbodies = GetComponentsInChildren(typeof(Rigidbody));
                            foreach (Rigidbody child in childbodies) {
                                if (((ControlCardKlondike)child.gameObject.GetComponent("ControlCardKlondike")).thelast == false) {
                                    child.isKinematic = true;
                                }
                            }
                        }
                    }
                }
            }
            // On a base with mycolor 0, every rigidbody in its hierarchy, including its own,
            // becomes kinematic.
            if (transform.childCount > 0 && thenumber == 0 && GameController.animating == false && droping == false) {
                if (thebase) {
                    if (mycolor == 0) {
                        Component[] children = GetComponentsInChildren(typeof(Rigidbody));
                        foreach (Rigidbody child in children) {
                            child.isKinematic = true;
                        }
                    }
                }
            }
        }

        // A resting face-up card in play whose local z relative to a card or base parent is below
        // 0.0015 is set to local z -0.020. The same pose is reapplied on any later frame where it
        // slips back.
        if (grabbed == false && thenumber == 0 && playing == true && GetComponent<Rigidbody>().isKinematic == true && GameController.animating == false && GameController.animating == false && droping == false && CreateCardsKlondike.finished == false) {
            if (transform.parent) {
                if (transform.localPosition.z < 0.0015f) {
                    if ((transform.parent.name == "Card Klondike(Clone)") || (transform.parent.name == "Base Klondike(Clone)")) {
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.020f);
                    }
                }
            }
        }
        // Interaction eligibility is recomputed every frame. Grabbable cases are: top non-base
        // cards, top base cards in play, cards that are not last, flipable, base, playing or
        // helper, and the base with number 0 and mycolor 4. Everything else is put on "Nothing",
        // so the XR interactor ignores it.
        if ((thelast && !thebase) || (thelast && thebase && playing) || (!thelast && !flipable && !thebase && !playing && !helper) || (thebase && mynumber == 0 && mycolor == 4)) {
            xRSimple.interactionLayers = InteractionLayerMask.GetMask("Default");
        }
        else {
            xRSimple.interactionLayers = InteractionLayerMask.GetMask("Nothing");
        }
    }

    // undo moves
    public IEnumerator UndoMove() {
        // First phase: detach from parent and children, then restore position, rotation and
        // kinematic state. Detaching means moving this card does not drag other cards with it.
        if (positions.Count > 0 && rotations.Count > 0) {
            transform.parent = null;
            transform.DetachChildren();
            transform.position = (Vector3)positions.Pop();
            transform.rotation = (Quaternion)rotations.Pop();
            if (GetComponent<Rigidbody>().isKinematic == false) {
                GetComponent<Rigidbody>().linearVelocity = new Vector3(0.0f, -10.0f, 0f); // fix latest drop vs undo
                GetComponent<Rigidbody>().angularVelocity = Vector3.zero; // fix latest drop vs undo
            }
            GetComponent<Rigidbody>().isKinematic = (bool)kinematics.Pop();
            // Keeps Update from setting thelast while the card has no parent or children.
            bypasslast = true;
        }
        // Coroutines started from Update run their first phase at once, so after this yield every
        // card has reached its saved pose before any card is reparented. Assigning a parent keeps
        // world position.
        yield return null;
        if (parents.Count > 0 && flipables.Count > 0) {
            transform.parent = (Transform)parents.Pop();
            flipable = (bool)flipables.Pop();
            thelast = (bool)thelasts.Pop();
            thebase = (bool)thebases.Pop();
            helper = (bool)helpers.Pop();
            playing = (bool)players.Pop();
            gameObject.layer = (int)layers.Pop();
            bypasslast = false;
        }
    }

    /// <summary>
    /// Drops the newest snapshot. Through SendMessage it runs on every card when a grab ends
    /// without a placement, cancelling the snapshot pushed at grab.
    /// </summary>
    void PopAllPiles() {
        positions.Pop();
        rotations.Pop();
        kinematics.Pop();
        parents.Pop();
        flipables.Pop();
        thelasts.Pop();
        thebases.Pop();
        helpers.Pop();
        players.Pop();
        layers.Pop();
    }

    public void OnMouseDownVR() {
        if (GameController.animating == false && CreateCardsKlondike.finished == false) {
            if (thelast == true && playing == true && grabbed == false) {
                // Snapshots all 52 cards and pushes false onto MovesArray before a grab. A deal
                // click pushes true instead.
                if ((CreateCardsKlondike.base1)) {
                    // Record all piles before the move
                    for (int i = 0; i < 52; i++) {
                        CreateCardsKlondike.CardsArray[i].card.SendMessage("SavePosition");
                    }
                    CreateCardsKlondike.saveGame = true;
                    CreateCardsKlondike.MovesArray.Push(false);
                    CreateCardsKlondike.Card1Array.Push((CreateCardsKlondike.card1));
                    CreateCardsKlondike.Card2Array.Push((CreateCardsKlondike.card2));
                    CreateCardsKlondike.Card3Array.Push((CreateCardsKlondike.card3));
                    lastclicked = transform;
                }
            }


            // Only a face-up top card that is in play can be lifted. It is raised to y = 1 and
            // moved from layer 9 to layer 10.
            if (thelast == true && flipable == false && playing == true && grabbed == false) {
                placeable = false;
                originalyposition = transform.position;
                originalrotation = transform.rotation;
                transform.position = new Vector3(transform.position.x, 1, transform.position.z); //up;
                if (gameObject.layer == 9) {
                    gameObject.layer = 10;
                }

                screenSpace = Camera.main.WorldToScreenPoint(transform.position);
                // Depth is the card's screen depth adjusted by the pointer's vertical offset times
                // 0.030 times the cotangent of CameraControl.y in degrees. At 45 degrees the
                // cotangent is 1, so a pointer 100 px above the card adds 3 units.
                float distancetocamera = screenSpace.z + ((Input.mousePosition.y - screenSpace.y) * 0.030f) * Mathf.Cos(CameraControl.y * Mathf.PI / 180) / Mathf.Sin(CameraControl.y * Mathf.PI / 180);
                // Offset keeps the card at the same place under the pointer instead of snapping
                // its center to it.
                offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distancetocamera));
                // Publishes the held card to every other card's Update.
                thenumber = mynumber;
                thesuite = mysuite;
                thecolor = mycolor;
                thecard = transform;
                grabbed = true;
                grabbing = true;

            }

        }
        // Release sets clickTime. A press within 0.5 s of the last release counts as a
        // double-click: release at 10.0 and press at 10.3 gives 10.3 < 10.5. A double-click widens
        // base reach to 200; the next such press resets the flag.
        if (Time.time < clickTime + doubleclickTime && doubleclicked == false) {
            doubleclicked = true;
            placerange = 200;
        }
        else {
            doubleclicked = false;
        }
    }

    public void OnMouseDragVR() {
        if (grabbed && GameController.animating == false) {

            // Same depth formula as at grab. The card keeps y = 1 and takes x and z from the
            // pointer plus the grab offset.
            float distancetocamera = screenSpace.z + ((Input.mousePosition.y - screenSpace.y) * 0.030f) * Mathf.Cos(CameraControl.y * Mathf.PI / 180) / Mathf.Sin(CameraControl.y * Mathf.PI / 180);
            Vector3 curScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, distancetocamera);
            Vector3 MousePosWorld;

            MousePosWorld = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
            transform.position = new Vector3(transform.position.x, 1.0f, transform.position.z);
            transform.position = new Vector3(MousePosWorld.x, transform.position.y, transform.position.z);
            transform.position = new Vector3(transform.position.x, transform.position.y, MousePosWorld.z);
        }
    }

    /// <summary>
    /// Lets a plain void call trigger the release coroutine.
    /// </summary>
    public void OnMouseUpPR() {
        StartCoroutine(OnMouseUpVR());
    }
    public IEnumerator OnMouseUpVR() {
        clickTime = Time.time; //Reset the counter when the mouse is released.
        if (doubleclicked) {
            doubleclicked = false;
        }
        if (GameController.animating == false) {
            if (grabbed == true) {

                // Placement: reparent to the target, set layer 9 and lift the card 0.005 above a
                // base or 0.05 above a card. For example, a card target at (2, 0.1, 5) gives (2,
                // 0.15, 4).
                if (placeable == true) {

                    transform.parent = theplace;
                    gameObject.layer = 9;
                    Vector3 finalposition = theplace.position;

                    if (mainbaseplace == true) {
                        finalposition = new Vector3(finalposition.x, finalposition.y + 0.005f, finalposition.z - placeoffset);
                    }
                    else {
                        finalposition = new Vector3(finalposition.x, finalposition.y + 0.05f, finalposition.z - placeoffset);
                    }
                    StartCoroutine(MoveCard(finalposition));

                    if (mainbaseplace == true) {
                        thebase = true;

                        mainbaseplace = false;
                    }
                    else {
                        thebase = false;
                    }
                    checkparents = true;
                    helper = false;


                }
                else {
                    // No target: a card more than 2.5 units away animates back. A nearer one snaps
                    // to its original pose and falls under physics from y = 1.
                    if ((originalyposition - transform.position).magnitude > 2.5f) {
                        StartCoroutine(MoveCard(originalyposition));
                    }
                    else {
                        transform.position = originalyposition;
                        transform.rotation = originalrotation;
                        {
                            transform.position = new Vector3(transform.position.x, 1, transform.position.z);
                        }
                        {
                            GetComponent<Rigidbody>().isKinematic = false;
                            GetComponent<Rigidbody>().useGravity = true;
                            GetComponent<Rigidbody>().linearVelocity = new Vector3(0.0f, -10.0f, 0f); // fix latest drop vs undo
                            GetComponent<Rigidbody>().angularVelocity = Vector3.zero; // fix latest drop vs undo
                            GetComponent<Rigidbody>().WakeUp(); // fix latest drop vs undo
                        }
                    }

                    // Nothing moved, so the snapshot taken at grab is discarded on every card.
                    if ((CreateCardsKlondike.base1)) {
                        for (int i = 0; i < 52; i++) {
                            CreateCardsKlondike.CardsArray[i].card.SendMessage("PopAllPiles");
                        }
                        CreateCardsKlondike.MovesArray.Pop();
                        CreateCardsKlondike.Card1Array.Pop();
                        CreateCardsKlondike.Card2Array.Pop();
                        CreateCardsKlondike.Card3Array.Pop();
                    }
                }
                placerange = 2.0f;
                placeable = false;

                // MoveCard sets animating before its first yield, so this waits for the whole
                // animation before the grab flags are released.
                while (GameController.animating == true) {

                    yield return null;
                }
                // Lets the next collision play the drop sound and freeze the card.
                droping = true;
                grabbed = false;



                grabbing = false;
                StartCoroutine(DelayedCheck());
            }
            else {
                // A click without a grab on a face-down top card flips it.
                if (flipable == true && thelast == true) {
                    transform.position = new Vector3(transform.position.x, 1, transform.position.z);
                    StartCoroutine(FlipCard());
                    flipable = false;
                }
                // A click on a card not in play, or on the mycolor 4 base, with nothing held
                // records a snapshot marked true on MovesArray and sets deal3.
                if (playing == false & grabbing == false) {
                    if ((thebase == true && mycolor == 4) || thebase == false) {
                        // Record all piles before the deal
                        CreateCardsKlondike.deal3 = true;
                        for (int i = 0; i < 52; i++) {
                            CreateCardsKlondike.CardsArray[i].card.SendMessage("SavePosition");
                        }
                        CreateCardsKlondike.saveGame = true;
                        CreateCardsKlondike.MovesArray.Push(true);
                        CreateCardsKlondike.Card1Array.Push((CreateCardsKlondike.card1));
                        CreateCardsKlondike.Card2Array.Push((CreateCardsKlondike.card2));
                        CreateCardsKlondike.Card3Array.Push((CreateCardsKlondike.card3));
                        lastclicked = transform;
                    }
                }
            }
            // Clears the held card on every release, so all highlights go back to white on the
            // next Update.
            thenumber = 0;
            thesuite = 0;
            thecolor = 0;
        }




    }

    /// <summary>
    /// Rotates -180 degrees about the up axis over timeAnim. Each frame starts again from the
    /// initial rotation, so no drift adds up, and the final pose is set exactly. animating blocks
    /// input and the Update checks while it runs.
    /// </summary>
    IEnumerator FlipCard() {
        float initTime = Time.time;
        Quaternion initrotation = transform.rotation;
        GameController.animating = true;
        GetComponent<Rigidbody>().isKinematic = true;

        GetComponent<AudioSource>().clip = flip;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        GetComponent<AudioSource>().Play();
        float timeAnim = CameraControl.timeAnim;
        while (Time.time < initTime + timeAnim) {
            yield return null;
            float distcovered = (Time.time - initTime);
            transform.rotation = initrotation;
            transform.Rotate(Vector3.up, (-180 * distcovered / timeAnim));
        }
        transform.rotation = initrotation;
        transform.Rotate(Vector3.up, -180);
        yield return null;
        // The card is handed back to physics with a downward push, and droping lets the landing
        // collision refreeze it.
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0.0f, -10.0f, 0f); // fix latest drop vs undo
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero; // fix latest drop vs undo
        GetComponent<Rigidbody>().WakeUp(); // fix latest drop vs undo
        GameController.animating = false;
    }

    /// <summary>
    /// Moves linearly from start to destination. With timeAnim 0.5, the card is halfway at 0.25 s.
    /// The fly sound plays only for moves longer than 4 units.
    /// </summary>
    IEnumerator MoveCard(Vector3 destino) {
        float initTime = Time.time;
        Vector3 origen = transform.position;
        GameController.animating = true;
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<AudioSource>().clip = fly;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        if ((transform.position - destino).magnitude > 4) {
            GetComponent<AudioSource>().Play();
        }
        float timeAnim = CameraControl.timeAnim;
        while (Time.time < initTime + timeAnim) {
            yield return null;
            float distcovered = (Time.time - initTime);
            transform.position = Vector3.Lerp(origen, destino, distcovered / timeAnim);
        }
        transform.position = destino;
        yield return null;
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0.0f, -10.0f, 0f); // fix latest drop vs undo
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero; // fix latest drop vs undo
        GetComponent<Rigidbody>().WakeUp(); // fix latest drop vs undo
        GameController.animating = false;
    }

    /// <summary>
    /// Follows the same steps as MoveCard.
    /// </summary>
    IEnumerator MoveCardFalling(Vector3 destino) {
        float initTime = Time.time;
        Vector3 origen = transform.position;
        GameController.animating = true;
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<AudioSource>().clip = fly;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        if ((transform.position - destino).magnitude > 4) {
            GetComponent<AudioSource>().Play();
        }
        float timeAnim = CameraControl.timeAnim;
        while (Time.time < initTime + timeAnim) {
            yield return null;
            float distcovered = (Time.time - initTime);
            transform.position = Vector3.Lerp(origen, destino, distcovered / timeAnim);
        }
        transform.position = destino;
        yield return null;
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0.0f, -10.0f, 0f); // fix latest drop vs undo
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero; // fix latest drop vs undo
        GetComponent<Rigidbody>().WakeUp(); // fix latest drop vs undo
        GameController.animating = false;
    }

    /// <summary>
    /// Opens the tidy window and counts the move. After 1 s it sets checkgame; 2 s later it closes
    /// the window unless a newer drop started. For drops at t=0 and t=1.5, the first run sees
    /// checkcount 2 at t=3, and the window stays open until t=4.5.
    /// </summary>
    IEnumerator DelayedCheck() {
        checklenght = true;
        int mycheck = ++checkcount;
        CreateCardsKlondike.movescounter++;
        yield return new WaitForSeconds(1.0f);
        CreateCardsKlondike.checkgame = true;
        yield return new WaitForSeconds(2.0f);
        // Only the latest drop's check closes the window, so an earlier one cannot cut it short.
        if (mycheck == checkcount) checklenght = false;
    }

    void OnCollisionEnter(Collision collisionInfo) {
        // Hits on rigidbodies in this card's own hierarchy, which includes its own body and any
        // cards it carries, are ignored. The drop clip is chosen by UISettings.selectionSet.
        if (droping) {
            foreach (Rigidbody child in GetComponentsInChildren(typeof(Rigidbody))) {
                if (child == collisionInfo.rigidbody) {
                    return;
                }
            }

            GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.75f, 1.5f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
            droping = false;
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }
    /// <summary>
    /// An input of -1 is stored as 0, as in ApplySuite and ApplyColor.
    /// </summary>
    void ApplyNumber(int tnumber) {
        if (tnumber == -1) tnumber = 0;
        mynumber = tnumber;
    }
    void ApplySuite(int tsuite) {
        if (tsuite == -1) tsuite = 0;
        mysuite = tsuite;
    }
    void ApplyColor(int tcolor) {
        if (tcolor == -1) tcolor = 0;
        mycolor = tcolor;
    }
    /// <summary>
    /// These setters cast their argument to bool, so a caller must pass a boxed bool; any other
    /// type throws InvalidCastException.
    /// </summary>
    void MakeLast(object tlast) {
        thelast = (bool)tlast;
    }
    void MakeFlipable(object tflip) {
        flipable = (bool)tflip;
    }
    void MakeBase(object tbase) {
        thebase = (bool)tbase;
    }
    void MakePlaying(object tplay) {
        playing = (bool)tplay;
    }
    void MakeHelper(object thelp) {
        helper = (bool)thelp;
    }
    void MakeDnsave(object dnsave) {
        donotsave = (bool)dnsave;
    }
    /// <summary>
    /// Pushes the ten values UndoMove restores. Position, rotation and kinematic state are popped
    /// in its first phase, the rest in its second.
    /// </summary>
    void SavePosition() {
        if (!donotsave) {
            donotsave = true;
            positions.Push(transform.position);
            rotations.Push(transform.rotation);
            parents.Push(transform.parent);
            flipables.Push(flipable);
            thelasts.Push(thelast);
            thebases.Push(thebase);
            helpers.Push(helper);
            players.Push(playing);
            layers.Push(gameObject.layer);
            kinematics.Push(GetComponent<Rigidbody>().isKinematic);
            donotsave = false;
        }
    }

    /// <summary>
    /// Simulates a double-click: press, widen base reach to 200, then wait one frame. During that
    /// frame the other cards' Update sees the published card and can claim theplace before the
    /// release runs.
    /// </summary>
    IEnumerator TryAutoPlay() {
        if (thenumber == 0 && !grabbing) {
            OnMouseDownVR();
            doubleclicked = true;
            placerange = 200;
            yield return null;
            StartCoroutine(OnMouseUpVR());
        }
    }
}
