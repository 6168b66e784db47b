/*
 * Runs one card of a Canfield-style solitaire table. Each frame, Update checks whether the card
 * being held could land on this card or base. It tints the card when it can, and it decides
 * whether the XR interactable accepts interaction. Pointer handlers are called in press, drag,
 * release order. The press snapshots every card's state. The release either parents the card to
 * the recorded target and animates it there, or sends it back and discards the snapshot. Static
 * fields such as thecard, thenumber, placeable, theplace and checklenght are shared by all card
 * instances and pass data between the held card and the cards judging where it may land. MoveCard
 * and FlipCard hold GameController.animating true while they run, which pauses most of Update and
 * the end of a release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

[System.Serializable]
public class ControlCardCanfield : MonoBehaviour
{
    /// <summary>
    /// Clips played on flip and on long moves; drops is indexed by UISettings.selectionSet when the
    /// card lands, and gris is the tint shown on a valid drop target.
    /// </summary>
    public AudioClip flip;
    public AudioClip fly;
    public AudioClip[] drops;
    public Color gris;

    /// <summary>
    /// screenSpace and offset are captured on press so dragging keeps the grab point;
    /// originalyposition is where a failed drop sends the card back.
    /// </summary>
    private Vector3 screenSpace, offset, originalyposition;
    private Quaternion originalrotation;

    public bool grabbed;
    /// <summary>
    /// grabbing is static and stays true while any card is held; it blocks undo and autoplay for
    /// every card.
    /// </summary>
    public static bool grabbing;

    /// <summary>
    /// Rank comparisons in Update treat 13 and 1 as adjacent, and mycolor values 3 and 4 switch on
    /// special base behaviour.
    /// </summary>
    public int mynumber, mysuite, mycolor;

    /// <summary>
    /// Role flags set through the Make* messages and captured by SavePosition, so undo can restore
    /// them.
    /// </summary>
    public bool thelast = false, flipable = false, thebase = false, playing = false, helper = false, reserve = false;
    public Transform cardsRoot;

    /// <summary>
    /// The held card's rank, suit and colour. thenumber starts at -5 and is reset to 0 on release,
    /// so Update reads thenumber &gt; 0 as "a card is held".
    /// </summary>
    public static int thenumber, thesuite = 0, thecolor = 0;
    public static Transform thecard;
    /// <summary>
    /// Whichever candidate matched last in the frame writes the drop target; placeoffset is 1 for a
    /// tableau card and 0 for a base, and is subtracted from the target's z on release.
    /// </summary>
    public static bool placeable = false;
    public static Transform theplace;
    public static int placeoffset;
    private bool checksons, checkparents = false;
    /// <summary>
    /// True when the target is a base whose mycolor is not 3; it tells the release to turn the
    /// dropped card into a base.
    /// </summary>
    public static bool mainbaseplace = false;

    /// <summary>
    /// A press within 0.5 s of the previous release counts as a double click.
    /// </summary>
    private float doubleclickTime = .5f;
    private float clickTime = -999.0f;
    private bool doubleclicked = false;

    /// <summary>
    /// Distance within which a base accepts the held card: 2 normally, 200 during a double click or
    /// autoplay, and set back to 2 on every release.
    /// </summary>
    public static float placerange;

    /// <summary>
    /// Ten parallel stacks holding one entry per SavePosition call; they must be pushed and popped
    /// together, or later undos restore mismatched state.
    /// </summary>
    private Stack<object> positions, rotations, parents, flipables, thelasts, thebases, helpers, reserves, players, layers;

    private bool donotsave = false;
    public static Transform lastclicked;
    /// <summary>
    /// Set while UndoMove is between its two frames, so Update does not re-mark the card as last.
    /// </summary>
    private bool bypasslast = false;
    /// <summary>
    /// Set after a move, flip or release so that the next collision plays the drop sound once.
    /// </summary>
    private bool droping = false;
    /// <summary>
    /// checklenght marks the settle window after a drop, and checkcount identifies the newest
    /// DelayedCheck.
    /// </summary>
    public static bool checklenght = false;
    static int checkcount;

    /// <summary>
    /// The reserve card currently marked last; an empty mycolor 3 base pulls it over in Update.
    /// </summary>
    public static GameObject lastreserve;

    private XRSimpleInteractable xRSimple;

    /// <summary>
    /// Every card runs this, so the shared statics are reset to the same values once per card.
    /// </summary>
    void Start()
    {
        xRSimple = GetComponent<XRSimpleInteractable>();
        autoplaying = false;
        grabbing = false;
        thenumber = -5;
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
        reserves = new Stack<object>();
        players = new Stack<object>();
        layers = new Stack<object>();
        donotsave = false;
        bypasslast = false;
        droping = false;
    }

    void Update()
    {
        if (!GameController.animating)
        {
            // Aplica color.
            float mydist = 10.0f;
            bool nochild = true;
            // A positive thenumber means a card is held; its distance and whether it carries cards
            // feed both match tests below.
            if (thenumber > 0)
            {
                mydist = (thecard.position - transform.position).magnitude;
                if (thecard.childCount > 0)
                {
                    nochild = false;
                }
            }

            // Color amarillo.
            if (thelast && !thebase && !helper && thenumber != 0 && thecolor != mycolor && mydist<2.0f && transform.childCount == 0 && !reserve
                && (thenumber == mynumber - 1 || (thenumber == 13 && mynumber == 1)))
            {
                // Tableau match: holding a 6 within 2 units of a childless last 7 of another
                // mycolor tints it and records it with offset 1; a held 13 also matches a 1.
                GetComponent<Renderer>().materials[1].color = gris;
                placeable = true;
                theplace = transform;
                placeoffset = 1;
                mainbaseplace = false;
            }
            else
            {
                // Tint is reset for tableau last cards, but placeable is cleared only if this card
                // was the recorded target, so another card's match from the same frame survives.
                if (thelast && !thebase && !helper)
                {
                    GetComponent<Renderer>().materials[1].color = Color.white;
                    if (theplace == transform) placeable = false;
                }
            }

            // Color cian.
            if (thebase && thenumber != 0 && ((thesuite == mysuite && mydist < placerange && nochild
                && (thenumber == mynumber + 1 || (thenumber == 1 && mynumber == 13))) || (mycolor == 3 && thelast && mydist < 2.0f)))
            {
                // Base match: same suit, held rank one above the top (a 5 onto a 4, or a 1 onto a
                // 13), within placerange, and only when the held card carries no cards; a mycolor
                // 3 base that is last accepts any card within 2 units.
                GetComponent<Renderer>().materials[0].color = gris;
                GetComponent<Renderer>().materials[1].color = gris;
                placeable = true;
                theplace = transform;
                placeoffset = 0;

                // Dropping on a mycolor 3 base leaves the card a non-base, whereas the other bases
                // make it a base.
                if (mycolor != 3)
                {
                    mainbaseplace = true;
                }
                else
                {
                    mainbaseplace = false;
                }
            }
            else
            {
                if (thebase)
                {
                    GetComponent<Renderer>().materials[0].color = Color.white;
                    GetComponent<Renderer>().materials[1].color = Color.white;
                    if (theplace == transform) placeable = false;
                }
            }

            // A playing card with nothing stacked on it becomes last, except during an undo.
            if (playing && !bypasslast && transform.childCount == 0)
            {
                thelast = true;
            }

            // A mycolor 3 base is last only while empty; otherwise its first child's local z is
            // lifted to 0.02 if it sank below zero.
            if (thebase && mycolor == 3)
            {
                if (transform.childCount == 0)
                {
                    thelast = true;
                }
                else
                {
                    thelast = false;
                    Transform mychildren = transform.GetChild(0);
                    if (mychildren.localPosition.z < 0f)
                    {
                        Vector3 tmparray = mychildren.localPosition;
                        tmparray.z = 0.02f;
                        mychildren.localPosition = tmparray;
                    }
                }
            }

            if (thelast && playing && !thebase && !helper && !reserve && transform.parent && transform.parent.name == "Card Canfield(Clone)")
            {
                // When the parent card is one rank higher and of another colour, it is marked last
                // too. Repeated one level per frame, this makes every card of an alternating
                // descending run grabbable.
                ControlCardCanfield mymom = (ControlCardCanfield)transform.parent.GetComponent(typeof(ControlCardCanfield));
                if (mymom.mycolor != mycolor)
                {
                    if (mymom.mynumber == mynumber + 1 || (mymom.mynumber == 1 && mynumber == 13))
                    {
                        mymom.thelast = true;
                    }
                }
            }

            if (checklenght && playing && !grabbed && !thebase && !helper && reserve && transform.parent && transform.parent.name == "Card Canfield(Clone)")
            {
                // During the settle window, reserve cards lying on other cards are pinned at local
                // z 0.02 and made kinematic.
                Vector3 temparray = transform.localPosition;
                temparray.z = 0.02f;
                transform.localPosition = temparray;
                ((Rigidbody)GetComponent(typeof(Rigidbody))).isKinematic = true;
            }

            if (reserve && thelast)
            {
                // A reserve card that is last publishes itself, and a card that stops being
                // reserve clears the static if it was the one published.
                lastreserve = this.gameObject;
            }

            if (lastreserve == gameObject && !reserve)
            {
                lastreserve = null;
            }

            if (!CreateCardsCanfield.finished && Application.loadedLevelName == "Game" && !grabbing && !CreateCardsCanfield.dealing)
            {
                // Undo is triggered by a camera double tap, the U key, or Ctrl or Cmd with Z. Each
                // card starts its own UndoMove, so one press restores every card's newest
                // snapshot.
                if (CameraControl.doubletap || Input.GetKeyUp("u") || (Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd") || Input.GetKey("left ctrl") || Input.GetKey("right ctrl"))))
                {
                    StartCoroutine(UndoMove());
                }
            }
        }

        if (checklenght && thenumber == 0 && !GameController.animating && !droping && thebase && mycolor == 3 && !reserve)
        {
            // Tidy pass, run by a non-reserve mycolor 3 base while nothing is held. It finds the
            // smallest world z and the largest local y among the cards stacked under it. Each
            // frame it then shifts them 0.01 in z toward the range 9 to 9.5 and aligns their y.
            // With no stacked cards, minz stays 15 and nothing moves.
            Component[] children = GetComponentsInChildren(typeof(Transform));
            float minz = 15f;
            float maxyp = -5f;
            foreach (Transform t in children)
            {
                if (t.parent && t.parent.name == "Card Canfield(Clone)" && t.position.z < minz)
                {
                    minz = t.position.z;
                }
                if (t.parent && t.parent.name == "Card Canfield(Clone)" && t.localPosition.y > maxyp)
                {
                    maxyp = t.localPosition.y;
                }
            }

            if (minz < 9.0f)
            {
                foreach (Transform t in children)
                {
                    if (t.parent && t.parent.name == "Card Canfield(Clone)")
                    {
                        Vector3 temparray = t.localPosition;
                        temparray.y = maxyp;
                        t.localPosition = temparray;

                        Vector3 temparray3 = t.position;
                        temparray3.z = t.position.z + 0.01f;
                        t.position = temparray3;
                    }
                }
            }

            if (minz > 9.5f)
            {
                foreach (Transform t in children)
                {
                    if (t.parent && t.parent.name == "Card Canfield(Clone)")
                    {
                        Vector3 temparray = t.localPosition;
                        temparray.y = maxyp;
                        t.localPosition = temparray;

                        Vector3 temparray3 = t.position;
                        temparray3.z = t.position.z - 0.01f;
                        t.position = temparray3;

                        // While the pile moves down in z, local y is kept at -0.833 or above.
                        if (t.localPosition.y < -0.833f)
                        {
                            Vector3 temparray2 = t.localPosition;
                            temparray2.y = -0.833f;
                            t.localPosition = temparray2;
                        }
                    }
                }
            }
        }

        // Snap cards to table when falling
        // Acomodar las cartas que caen, suben de punto.
        if (checklenght && playing && thenumber == 0 && !GameController.animating && !droping && !CreateCardsCanfield.finished && transform.parent &&
            (transform.parent.name == "Card Canfield(Clone)" || transform.parent.name == "Base Canfield(Clone)"))
        {
            // A card that has sunk below local z 0.0015 on a card or base is lifted back to 0.02,
            // and if it is not kinematic it is given a straight downward velocity with no spin.
            if (transform.localPosition.z < 0.0015f)
            {
                Vector3 temparray = transform.localPosition;
                temparray.z = 0.02f;
                transform.localPosition = temparray;

                Rigidbody rb = GetComponent<Rigidbody>();
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = new Vector3(0f, -10f, 0f);
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }

        if (checklenght && thebase && mycolor == 3 && transform.childCount == 0)
        {
            // An empty mycolor 3 base pulls the published reserve card 0.5 above itself, clears
            // its helper and reserve flags, releases it and reparents it here. The cleared reserve
            // flag then makes that card drop the lastreserve static.
            if (lastreserve)
            {
                lastreserve.SendMessage("MoveCard", new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z));
                lastreserve.SendMessage("MakeCheck", true);
                lastreserve.SendMessage("MakeHelper", false);
                lastreserve.SendMessage("MakeReserve", false);
                lastreserve.SendMessage("ReleaseReserve");
                lastreserve.transform.parent = transform;
            }
        }

        // Only last cards that are not bases, last playing bases, cards with none of the role
        // flags set, and the mycolor 4 base of rank 0 stay on the Default interaction layer; every
        // other card gets the Nothing mask.
        if ((thelast && !thebase) || (thelast && thebase && playing) || (!thelast && !flipable && !thebase && !playing && !helper) || (thebase && mynumber == 0 && mycolor == 4))
        {
            xRSimple.interactionLayers = InteractionLayerMask.GetMask("Default");
        }
        else
        {
            xRSimple.interactionLayers = InteractionLayerMask.GetMask("Nothing");
        }
    }

    /// <summary>
    /// Restores one snapshot in two frames. First it detaches from its parent and children and
    /// restores the pose; on the next frame it reparents and restores the flags and layer. Setting
    /// the parent keeps the world pose, so the restored position holds. It also ends the settle
    /// window.
    /// </summary>
    public IEnumerator UndoMove()
    {
        if (positions.Count > 0 && rotations.Count > 0)
        {
            checklenght = false;
            bypasslast = true;
            transform.parent = null;
            transform.DetachChildren();
            transform.position = (Vector3)positions.Pop();
            transform.rotation = (Quaternion)rotations.Pop();
            Rigidbody rb = GetComponent<Rigidbody>();
            if (!rb.isKinematic)
            {
                rb.linearVelocity = new Vector3(0f, -10f, 0f);
                rb.angularVelocity = Vector3.zero;
            }
        }

        yield return null;

        if (parents.Count > 0 && flipables.Count > 0)
        {
            transform.parent = (Transform)parents.Pop();
            flipable = (bool)flipables.Pop();
            thelast = (bool)thelasts.Pop();
            thebase = (bool)thebases.Pop();
            helper = (bool)helpers.Pop();
            reserve = (bool)reserves.Pop();
            playing = (bool)players.Pop();
            gameObject.layer = (int)layers.Pop();
            bypasslast = false;
        }
    }

    /// <summary>
    /// Drops the newest snapshot without applying it. Stack.Pop throws on an empty stack, so this
    /// must follow a SavePosition.
    /// </summary>
    void PopAllPiles()
    {
        positions.Pop();
        rotations.Pop();
        parents.Pop();
        flipables.Pop();
        thelasts.Pop();
        thebases.Pop();
        helpers.Pop();
        reserves.Pop();
        players.Pop();
        layers.Pop();
    }

    // Ejecutado de manera general desde los Cards No VR.
    public void OnMouseDownVR()
    {
        if (!GameController.animating)
        {
            if (!CreateCardsCanfield.finished)
            {
                if (thelast && playing && !grabbed)
                {
                    // Pressing a last playing card first snapshots all 52 cards and pushes false,
                    // plus the card1 to card3 values, onto the shared undo stacks.
                    for (int i = 0; i < 52; i++)
                    {
                        CreateCardsCanfield.CardsArray[i].card.SendMessage("SavePosition");
                    }
                    CreateCardsCanfield.saveGame = true;
                    CreateCardsCanfield.MovesArray.Push(false);
                    CreateCardsCanfield.Card1Array.Push(CreateCardsCanfield.card1);
                    CreateCardsCanfield.Card2Array.Push(CreateCardsCanfield.card2);
                    CreateCardsCanfield.Card3Array.Push(CreateCardsCanfield.card3);
                    lastclicked = transform;
                }
                if (thelast && !flipable && playing && !grabbed)
                {
                    // A face-up card is lifted to y = 1 and becomes the held card; the
                    // pointer-to-world offset is kept for dragging.
                    placeable = false;
                    originalyposition = transform.position;
                    originalrotation = transform.rotation;

                    float height = 1.0f;
                    Vector3 temparray2 = transform.position;
                    temparray2.y = height;
                    transform.position = temparray2;

                    // Desactiva detección de teleport en esta carta
                    if (gameObject.layer == 9)
                    {
                        gameObject.layer = 10;
                    }

                    screenSpace = Camera.main.WorldToScreenPoint(transform.position);
                    // Depth is adjusted by the pointer's vertical offset times 0.03 and the
                    // cotangent of CameraControl.y. At 45° a pointer 100 px above the card adds 3;
                    // at 90° it adds nothing.
                    float zScreenPos = screenSpace.z + (Input.mousePosition.y - screenSpace.y) * .03f * Mathf.Cos(CameraControl.y * Mathf.Deg2Rad) / Mathf.Sin(CameraControl.y * Mathf.Deg2Rad);

                    offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, zScreenPos));
                    thenumber = mynumber;
                    thesuite = mysuite;
                    thecolor = mycolor;
                    thecard = transform;
                    grabbed = true;
                    grabbing = true;
                    // The card and the cards stacked on it become kinematic without gravity, so
                    // the whole run follows the drag.
                    foreach (Rigidbody rb in GetComponentsInChildren(typeof(Rigidbody)))
                    {
                        rb.useGravity = false;
                        rb.isKinematic = true;
                    }
                }
            }
        }

        // Revisa si se hizo un doble click (para usar autoplay).
        if (Time.time < clickTime + doubleclickTime && !doubleclicked)
        {
            // The flag is cleared on a third quick press, so only alternate presses count as
            // double clicks.
            doubleclicked = true;
            placerange = 200.0f;
        }
        else
        {
            doubleclicked = false;
        }
    }

    // Ejecutado de manera general desde los Cards No VR.
    public void OnMouseDragVR()
    {
        if (grabbed && !GameController.animating)
        {
            // Uses the same depth rule as the press; the card moves in x and z while y stays at 1.
            float zScreenPos = screenSpace.z + (Input.mousePosition.y - screenSpace.y) * .03f * Mathf.Cos(CameraControl.y * Mathf.Deg2Rad) / Mathf.Sin(CameraControl.y * Mathf.Deg2Rad);
            Vector3 currentScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, zScreenPos);
            Vector3 currentPosition = Camera.main.ScreenToWorldPoint(currentScreenSpace) + offset;

            float height = 1.0f;
            Vector3 temparray2 = transform.position;
            temparray2.y = height;
            transform.position = temparray2;

            Vector3 temparray = transform.position;
            temparray.x = currentPosition.x;
            transform.position = temparray;

            Vector3 temparray3 = transform.position;
            temparray3.z = currentPosition.z;
            transform.position = temparray3;
        }
    }

    // Ejecutado desde el CardsManager VR.
    public void OnMouseUpPR()
    {
        // Lets callers that cannot start a coroutine trigger the release.
        StartCoroutine(OnMouseUpVR());
    }

    // Ejecutado de manera general desde los Cards No VR.
    public IEnumerator OnMouseUpVR()
    {
        // A release that ends a double click is not counted as a move, and it clears the flag.
        clickTime = Time.time;

        // No se cuenta el doble click como mov en estadisticas.
        if (doubleclicked)
        {
            doubleclicked = false;
        }
        else
        {
            CreateCardsCanfield.movescounter++;
        }
        
        if (!GameController.animating)
        {
            if (grabbed)
            {
                if (placeable)
                {
                    // The card is parented to the target and flown to its position, raised 0.02 in
                    // y and lowered by placeoffset in z. A tableau target at (3, 0, 10) gives (3,
                    // 0.02, 9).
                    transform.parent = theplace;
                    gameObject.layer = 9;
                    Vector3 destino = theplace.position;
                    destino.z = destino.z - placeoffset;
                    destino.y = destino.y + 0.02f;
                    StartCoroutine(MoveCard(destino));
                    if (mainbaseplace)
                    {
                        thebase = true;
                        mainbaseplace = false;
                    }
                    else
                    {
                        thebase = false;
                    }
                    checkparents = true;
                    helper = false;
                    reserve = false;
                }
                else
                {
                    // El mov es válido si moves la carta mas de 2 unidades.
                    if ((originalyposition - transform.position).magnitude > 2.0f)
                    {
                        // A card dropped more than 2 units from where it was pressed flies back; a
                        // nearer one snaps back instantly.
                        StartCoroutine(MoveCard(originalyposition));
                    }
                    else
                    {
                        transform.position = originalyposition;
                    }
                    // Si no se mueve la carta, no se tiene como una jugada para el undo.
                    for (int i = 0; i < 52; i++)
                    {
                        // Every card discards the snapshot taken on press, and the shared stacks
                        // lose their matching entries.
                        CreateCardsCanfield.CardsArray[i].card.SendMessage("PopAllPiles");
                    }
                    CreateCardsCanfield.MovesArray.Pop();
                    CreateCardsCanfield.Card1Array.Pop();
                    CreateCardsCanfield.Card2Array.Pop();
                    CreateCardsCanfield.Card3Array.Pop();
                }

                float height = 1.0f;
                Vector3 temparray2 = transform.position;
                temparray2.y = height;
                transform.position = temparray2;

                placerange = 2.0f;
                placeable = false;
                transform.rotation = originalrotation;

                // Gravity is restored only after the move animation ends, so physics does not
                // fight the lerp.
                while (GameController.animating)
                {
                    // Esperar a que se muevan bien las cartas en esta especie de mutex rufián.
                    yield return null;
                }

                // Active gravedad y detecciones.
                foreach (Rigidbody rb in GetComponentsInChildren(typeof(Rigidbody)))
                {
                    rb.useGravity = true;
                    rb.isKinematic = false;
                    rb.linearVelocity = new Vector3(0f, -10f, 0f);
                    rb.angularVelocity = Vector3.zero;
                }

                droping = true;
                grabbed = false;
                grabbing = false;
                // The release ends the grab and opens the settle window through DelayedCheck.
                StartCoroutine(DelayedCheck());
            }
            else
            {
                // Releasing a face-down last card that was not grabbed flips it.
                if (flipable && thelast)
                {
                    float height = 1.0f;
                    Vector3 temparray2 = transform.position;
                    temparray2.y = height;
                    transform.position = temparray2;

                    StartCoroutine(FlipCard());
                    flipable = false;
                }

                if (!playing && !autoplaying && ((thebase && mycolor == 4) || !thebase))
                {
                    // Clicking a non-playing card, whether a non-base or the mycolor 4 base, asks
                    // for a deal of three. It snapshots all cards and pushes true onto MovesArray.
                    // The check is skipped during autoplay.
                    CreateCardsCanfield.deal3 = true;
                    for (int i = 0; i < 52; i++)
                    {
                        CreateCardsCanfield.CardsArray[i].card.SendMessage("SavePosition");
                    }
                    CreateCardsCanfield.saveGame = true;
                    CreateCardsCanfield.MovesArray.Push(true);
                    CreateCardsCanfield.Card1Array.Push(CreateCardsCanfield.card1);
                    CreateCardsCanfield.Card2Array.Push(CreateCardsCanfield.card2);
                    CreateCardsCanfield.Card3Array.Push(CreateCardsCanfield.card3);
                    lastclicked = transform;
                }
            }

            // Clearing these tells every card's Update that nothing is held.
            thenumber = 0;
            thesuite = 0;
            thecolor = 0;
        }
    }

    /// <summary>
    /// Turns the card 180° about its up axis over timeAnim. Each frame it starts again from the
    /// rotation it had at the start, so turns do not add up; at half of timeAnim it is at -90°. It
    /// ends at exactly -180° and hands the card back to physics.
    /// </summary>
    IEnumerator FlipCard()
    {
        float timeAnim = CameraControl.timeAnim;    // En SOLITARIO se puede reducir o bien aumentar el tiempo, pero no en variaciones.
        float startTime = Time.time;

        Quaternion rotaa = transform.rotation;
        GameController.animating = true;

        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<AudioSource>().clip = flip;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        GetComponent<AudioSource>().Play();

        while (Time.time < startTime + timeAnim)
        {
            yield return null;
            float distCovered = (Time.time - startTime);
            transform.rotation = rotaa;
            transform.Rotate(Vector3.up, -180f * distCovered / timeAnim);
        }

        transform.rotation = rotaa;
        transform.Rotate(Vector3.up, -180f);
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().WakeUp();
        GameController.animating = false;
    }

    /// <summary>
    /// Identico a la función del mazo pero sin llamar a la verificación del juego.
    /// </summary>
    IEnumerator MoveCard(Vector3 destino)
    {
        float timeAnim = CameraControl.timeAnim;    // En SOLITARIO se puede reducir o bien aumentar el tiempo, pero no en variaciones.
        float startTime = Time.time;
        Vector3 origen = transform.position;
        GameController.animating = true;

        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<AudioSource>().clip = fly;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        if ((transform.position - destino).magnitude > 4f)
        {
            GetComponent<AudioSource>().Play();
        }
        
        while (Time.time < startTime + timeAnim)
        {
            yield return null;
            float distCovered = (Time.time - startTime);
            transform.position = Vector3.Lerp(origen, destino, distCovered / timeAnim);
        }

        transform.position = destino;
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, -10f, 0f);
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        GetComponent<Rigidbody>().WakeUp();
        GameController.animating = false;
    }

    /// <summary>
    /// Identico a la función del mazo pero sin llamar a la verificación del juego.
    /// </summary>
    IEnumerator MoveCardFalling(Vector3 destino)
    {
        float timeAnim = CameraControl.timeAnim;    // En SOLITARIO se puede reducir o bien aumentar el tiempo, pero no en variaciones.
        float startTime = Time.time;
        Vector3 origen = transform.position;
        GameController.animating = true;

        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<AudioSource>().clip = fly;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(.75f, 1.5f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        if ((transform.position - destino).magnitude > 4f)
        {
            GetComponent<AudioSource>().Play();
        }

        while (Time.time < startTime + timeAnim)
        {
            yield return null;
            float distCovered = (Time.time - startTime);
            transform.position = Vector3.Lerp(origen, destino, distCovered / timeAnim);
        }

        transform.position = destino;
        droping = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, -10f, 0f);
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        GetComponent<Rigidbody>().WakeUp();
        GameController.animating = false;
    }

    IEnumerator DelayedCheck()
    {
        // checklenght stays true for 3 s: the game check is requested after 1 s, and the tidy and
        // refill passes run for the whole window; only the latest drop's check closes it.
        checklenght = true;
        int mycheck = ++checkcount;
        yield return new WaitForSeconds(1f);
        CreateCardsCanfield.checkgame = true;
        yield return new WaitForSeconds(2f);
        // If one drop comes at 0 s and another at 2 s, the first check sees checkcount 2 at 3 s
        // and leaves the flag alone; the second closes it at 5 s.
        if (mycheck == checkcount) checklenght = false;
    }

    void OnCollisionEnter()
    {
        // Plays one drop sound per move or flip, then waits for the next move before playing
        // another.
        if (droping)
        {
            GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(.75f, 1.5f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
            droping = false;
        }
    }

    /// <summary>
    /// -1 is stored as 0; ApplySuite and ApplyColor follow the same rule.
    /// </summary>
    void ApplyNumber(int tnumber)
    {
        if (tnumber == -1)
        {
            tnumber = 0;
        }
        mynumber = tnumber;
    }

    void ApplySuite(int tsuite)
    {
        if (tsuite == -1)
        {
            tsuite = 0;
        }
        mysuite = tsuite;
    }

    void ApplyColor(int tcolor)
    {
        if (tcolor == -1)
        {
            tcolor = 0;
        }
        mycolor = tcolor;
    }

    /// <summary>
    /// SendMessage receivers taking an object; the cast fails unless a bool is sent.
    /// </summary>
    void MakeLast(object tlast)
    {
        thelast = (bool)tlast;
    }

    void MakeFlipable(object tflip)
    {
        flipable = (bool)tflip;
    }

    void MakeBase(object tbase)
    {
        thebase = (bool)tbase;
    }

    void MakePlaying(object tplay)
    {
        playing = (bool)tplay;
    }
    
    void MakeHelper(object thelp)
    {
        helper = (bool)thelp;
    }

    void MakeReserve(object tresv)
    {
        reserve = (bool)tresv;
    }

    void MakeCheck(object tcheck)
    {
        checkparents = (bool)tcheck;
    }

    /// <summary>
    /// Pushes one entry onto each of the ten stacks, so they stay aligned for UndoMove and
    /// PopAllPiles.
    /// </summary>
    void SavePosition()
    {
        if (!donotsave)
        {
            donotsave = true;
            positions.Push(transform.position);
            rotations.Push(transform.rotation);
            parents.Push(transform.parent);
            flipables.Push(flipable);
            thelasts.Push(thelast);
            thebases.Push(thebase);
            helpers.Push(helper);
            reserves.Push(reserve);
            players.Push(playing);
            layers.Push(gameObject.layer);
            donotsave = false;
        }
    }

    // autoplay.
    bool autoplaying = false;
    /// <summary>
    /// Simulates a double-click drop: it presses, widens placerange to 200 so a matching base is
    /// found at any distance, and waits one frame so Update can record the target. The release then
    /// does not count as a move, and autoplaying blocks the deal branch.
    /// </summary>
    IEnumerator TryAutoPlay()
    {
        if (!grabbing)
        {
            autoplaying = true;
            OnMouseDownVR();
            doubleclicked = true;
            placerange = 200.0f;
            yield return null;
            OnMouseUpPR();
            autoplaying = false;
        }
    }

    /// <summary>
    /// Waits for any running animation, then gives the card back to gravity with a downward push so
    /// it settles and plays its drop sound.
    /// </summary>
    IEnumerator ReleaseReserve()
    {
        while (GameController.animating)
        {
            yield return null;
        }
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, -10f, 0f);
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        droping = true;
    }

}
