/*
 * Draws a custom status bar with up to three columns of title and value text, an optional program
 * icon and, on the right, a container block showing the row count, a refresh timer, a first/last
 * marker, a default action and two browse buttons. A 20 ms timer drives a small state machine that
 * slides attention and information messages vertically over the regular content, and OnPaint reads
 * the offsets it leaves behind. Property setters store a value and invalidate, while
 * SelectColorStyle builds the brushes and pens OnPaint relies on once the control has a nonzero
 * size. The mouse handlers hit-test against positions recorded during the last paint and raise
 * BrowseButtonClicked, TimerClicked and ProgramIconClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView.Statusbar
{
    /// <summary>
    /// Paints everything itself: the constructor turns on user painting, and every visual change
    /// goes through Invalidate and OnPaint.
    /// </summary>
    public class ucStatusbar : Control, IDisposable
    {
        #region Konstanten

        private const int waitDuration = 100;
        /// <summary>
        /// Number of timer ticks the regular view waits before a pending message starts rolling in;
        /// at the 20 ms interval, 101 ticks is roughly two seconds. Only the ShowRegular branch of
        /// the tick advances the counter, while the Attention and Information setters push it past
        /// this limit to force an immediate switch.
        /// </summary>
        private const int changeDuration = 100;
        /// <summary>
        /// Pixels every layer moves up per tick while rolling; with a 50 pixel high bar an incoming
        /// layer needs ceil(50 / 2.75) = 19 ticks, about 0.38 s, to reach its resting position.
        /// </summary>
        private const double offsetYMovement = 2.75;
        private const int identificationWidth = 1;

        #endregion Konstanten

        #region Variablen

        private Icon pgmIcon = null;
        private bool ssl = false;
        /// <summary>
        /// Which of the first column's three value lines gets the SSL icon in front of it; the
        /// SSLLine setter clamps it to 1..3.
        /// </summary>
        private int sslLine = 2;

        /// <summary>
        /// Value texts. In the full layout they form three columns of three lines (1-3, 4-6, 7-9),
        /// each column drawn as one block; the small layout draws only 1, 4 and 7.
        /// </summary>
        private string txtInfo1 = "";
        private string txtInfo2 = "";
        private string txtInfo3 = "";
        private string txtInfo4 = "";
        private string txtInfo5 = "";
        private string txtInfo6 = "";
        private string txtInfo7 = "";
        private string txtInfo8 = "";
        private string txtInfo9 = "";

        /// <summary>
        /// Titles matching the value texts, drawn in the lighter color to the left of their values;
        /// a title column is skipped when all of its titles are empty.
        /// </summary>
        private string txtTitle1 = "";
        private string txtTitle2 = "";
        private string txtTitle3 = "";
        private string txtTitle4 = "";
        private string txtTitle5 = "";
        private string txtTitle6 = "";
        private string txtTitle7 = "";
        private string txtTitle8 = "";
        private string txtTitle9 = "";

        private bool showContainerBlock = false;
        /// <summary>
        /// Shown as the row count in the container block, with the singular wording used for
        /// exactly 1.
        /// </summary>
        private int rowCount = 0;
        private StatusbarContainerInfoType containerInfo = StatusbarContainerInfoType.None;
        private bool showContainerTimer = true;
        /// <summary>
        /// When set, the container block draws IconRefreshStopped instead of IconRefresh.
        /// </summary>
        private bool containerTimerLocked = false;
        /// <summary>
        /// Seconds shown next to the refresh icon, formatted as "{0}s".
        /// </summary>
        private int containerTimer = 0;

        private bool hideContainerButtons = false;

        /// <summary>
        /// Pending message texts that the rolling state machine checks; an empty string means no
        /// message of that kind.
        /// </summary>
        private string txtAttention = "";
        private string txtInformation = "";

        private string defaultAction;
        private Color identificationColor = Color.Green;
        private bool useIdentificationColor = false;
        private bool defaultActionIsBold = false;
        private Icon defaultActionIcon = null;
        private bool smallStatusbar = false;

        /// <summary>
        /// States of the message cycle: a Show state holds one layer at offset 0, and a RollingTo
        /// state moves all layers up until the named layer arrives at 0.
        /// </summary>
        private enum RollingState
        {
            ShowRegular,
            RollingToAttention,
            ShowAttention,
            RollingToInformation,
            ShowInformation,
            RollingToRegular
        }

        /// <summary>
        /// Ticks every 20 ms for the whole life of the handle, so ShowRegular keeps counting even
        /// when no message is pending.
        /// </summary>
        private Timer rollingTimer = null;
        private int rollingCounter = 0;
        /// <summary>
        /// Vertical pixel offsets of the three layers; 0 is the resting position, Height means just
        /// below the control, and negative values have scrolled out above.
        /// </summary>
        private double offsetYRegular = 0.0;
        private double offsetYInformation = 0.0;
        private double offsetYAttention = 0.0;
        private RollingState rolling = RollingState.ShowRegular;
        /// <summary>
        /// Texts actually drawn for the message layers; they keep the last message while it slides
        /// out after txtAttention or txtInformation has been cleared.
        /// </summary>
        private string txtRollingAttention = "";
        private string txtRollingInformation = "";

        /// <summary>
        /// Browse button geometry: buttonHeight is recalculated in OnPaint as Height minus twice
        /// buttonY, and buttonSpaceRight is the gap to the right edge.
        /// </summary>
        private int buttonWidth = 44;
        private int buttonHeight = 44;
        private int buttonSpace = 1;
        private int buttonSpaceRight = 5;

        /// <summary>
        /// The background brush and the pens below stay unset until SelectColorStyle runs, which it
        /// does from OnResize once the size is nonzero, from a color property setter or from
        /// UseMetro.
        /// </summary>
        private Brush brushBackground;
        private Brush brushButtonNormal;
        private Brush brushButtonHighlight;
        private Brush brushButtonSelected;

        private Pen penBackground1;
        private Pen penBackground2;
        private Pen penColor;
        private Pen penColorLight;
        private Pen penIdentification;
        private Pen penIdentificationAlpha;

        private Color bgColor;
        private Color fgColor;
        private Color fgColorLight;
        private Color fgNormal;
        private Color fgSelected;
        private Pen penButtonNormal;
        private Pen penButtonHighlight;
        private Pen penButtonSelected;
        private Brush brushBackgroundColor;

        /// <summary>
        /// Top-left corner of the back button as laid out by the last paint; DoHoverSelectButton
        /// hit-tests against it.
        /// </summary>
        private int buttonX;
        private int buttonY;
        /// <summary>
        /// Index of the hovered and the pressed browse button: -1 none, 0 back, 1 next. OnPaint
        /// draws button 0 with IconBack and button 1 with IconNext.
        /// </summary>
        private int highlighted;
        private int selected;
        /// <summary>
        /// Set when a left press or drag ends over a browse button; OnMouseUp raises
        /// BrowseButtonClicked only while this is still set, and pressedButton records which one (0
        /// maps to BrowseDown, 1 to BrowseUp).
        /// </summary>
        private bool sendClickOnMouseUp = false;
        private BrowseButtonType pressedButton = BrowseButtonType.BrowseDown;

        /// <summary>
        /// Bounds of the refresh icon from the last paint, without the 1 pixel press offset;
        /// timerState is 1 while the left button is held on it, otherwise 0.
        /// </summary>
        private Rectangle timerRectangle;
        private int timerState = 0;

        /// <summary>
        /// Bounds of the program icon from the last paint; programIconState works like timerState.
        /// </summary>
        private Rectangle programIconRectangle;
        private int programIconState = 0;


        /// <summary>
        /// Shows the full message text on mouse enter, because the bar may cut off a long message.
        /// </summary>
        private ToolTip toolTip;
        private bool useMetro = false;

        /// <summary>
        /// Owns the tooltip and the rolling timer, so Dispose releases both together.
        /// </summary>
        private IContainer components;

        #endregion Variablen

        #region Constructor

        public ucStatusbar()
            :
            base()
        {
            // Double buffered user painting keeps the 20 ms repaints during rolling from
            // flickering, because OnPaint draws the whole surface each time.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);

            components = new Container();
            toolTip = new ToolTip(components);

            // The timer starts right away; with no message pending it only advances rollingCounter
            // in ShowRegular.
            rollingTimer = new Timer(components);
            rollingTimer.Interval = 20;
            rollingTimer.Enabled = true;
            rollingTimer.Tick += new EventHandler(rollingTimer_Tick);

            Font = SystemFonts.MessageBoxFont;
            // The regular layer starts in view, and both message layers are parked at -100, above
            // the client area for any bar shorter than 100 pixels.
            offsetYRegular = 0;
            offsetYAttention = -100;
            offsetYInformation = -100;

            timerRectangle = new Rectangle(0, 0, 0, 0);
            programIconRectangle = new Rectangle(0, 0, 0, 0);

            // Initial guess from the construction-time Width; OnPaint recalculates buttonX
            // whenever the container block is drawn.
            buttonX = Width - 5 - buttonWidth - 4 - buttonWidth;
            buttonY = 5;
            highlighted = selected = -1;

            // Gradient area for the button brushes: the button size plus a 10 pixel margin, with
            // the colors running top to bottom (90 degrees). SelectColorStyle later replaces both
            // with solid brushes.
            Rectangle rect = new Rectangle(0, 0, buttonWidth + 10, buttonHeight + 10);
            penButtonNormal = new Pen(Color.FromArgb(0x3F, 0x3F, 0x3F));
            brushButtonNormal = new SolidBrush(Color.FromArgb(0x3F, 0x3F, 0x3F));
            penButtonHighlight = new Pen(Color.FromArgb(0xE3, 0xE3, 0xE3));
            brushButtonHighlight = new LinearGradientBrush(rect, Color.FromArgb(0xE3, 0xE3, 0xE3), Color.FromArgb(0x9A, 0x9A, 0x9A), 90.0F);
            penButtonSelected = new Pen(Color.FromArgb(0x9A, 0x9A, 0x9A));
            brushButtonSelected = new LinearGradientBrush(rect, Color.FromArgb(0x9A, 0x9A, 0x9A), Color.FromArgb(0xE3, 0xE3, 0xE3), 90);

            fgSelected = SystemColors.ControlText;
            fgNormal = SystemColors.HighlightText;
            bgColor = SystemColors.Control;
            brushBackgroundColor = new SolidBrush(bgColor);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Hides Control.Enabled so that enabling again clears stale hover and press indices;
        /// disabling leaves them as they are.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (value == true)
                {
                    selected = highlighted = -1;
                }

                base.Enabled = value;
            }
        }

        #region Programmicon

        public Icon ProgramIcon
        {
            get { return pgmIcon; }
            // A null icon removes both the icon and its click area, because OnPaint and the hit
            // tests check pgmIcon for null.
            set { pgmIcon = value; Invalidate(); }
        }

        #endregion Programmicon

        #region InfoText

        public string InfoText1
        {
            get { return txtInfo1; }
            set { txtInfo1 = value; Invalidate(); }
        }

        public string InfoText2
        {
            get { return txtInfo2; }
            set { txtInfo2 = value; Invalidate(); }
        }

        public string InfoText3
        {
            get { return txtInfo3; }
            set { txtInfo3 = value; Invalidate(); }
        }

        /// <summary>
        /// When true, OnPaint draws the first column line by line and reads IconSSL's size, so
        /// IconSSL has to be set before the next paint.
        /// </summary>
        public bool SSL
        {
            get { return ssl; }
            set { ssl = value; Invalidate(); }
        }

        public int SSLLine
        {
            get { return sslLine; }
            // Out-of-range values are clamped instead of rejected, for example 0 becomes 1 and 7
            // becomes 3.
            set
            {
                sslLine = value;
                if (sslLine < 1)
                {
                    sslLine = 1;
                }

                if (sslLine > 3)
                {
                    sslLine = 3;
                }

                Invalidate();
            }
        }

        public string InfoText4
        {
            get { return txtInfo4; }
            set { txtInfo4 = value; Invalidate(); }
        }

        public string InfoText5
        {
            get { return txtInfo5; }
            set { txtInfo5 = value; Invalidate(); }
        }

        public string InfoText6
        {
            get { return txtInfo6; }
            set { txtInfo6 = value; Invalidate(); }
        }

        public string InfoText7
        {
            get { return txtInfo7; }
            set { txtInfo7 = value; Invalidate(); }
        }

        public string InfoText8
        {
            get { return txtInfo8; }
            set { txtInfo8 = value; Invalidate(); }
        }

        public string InfoText9
        {
            get { return txtInfo9; }
            set { txtInfo9 = value; Invalidate(); }
        }

        #endregion InfoText

        #region InfoTitle

        public string InfoTitle1
        {
            get { return txtTitle1; }
            set { txtTitle1 = value; Invalidate(); }
        }

        public string InfoTitle2
        {
            get { return txtTitle2; }
            set { txtTitle2 = value; Invalidate(); }
        }

        public string InfoTitle3
        {
            get { return txtTitle3; }
            set { txtTitle3 = value; Invalidate(); }
        }

        public string InfoTitle4
        {
            get { return txtTitle4; }
            set { txtTitle4 = value; Invalidate(); }
        }

        public string InfoTitle5
        {
            get { return txtTitle5; }
            set { txtTitle5 = value; Invalidate(); }
        }

        public string InfoTitle6
        {
            get { return txtTitle6; }
            set { txtTitle6 = value; Invalidate(); }
        }

        public string InfoTitle7
        {
            get { return txtTitle7; }
            set { txtTitle7 = value; Invalidate(); }
        }

        public string InfoTitle8
        {
            get { return txtTitle8; }
            set { txtTitle8 = value; Invalidate(); }
        }

        public string InfoTitle9
        {
            get { return txtTitle9; }
            set { txtTitle9 = value; Invalidate(); }
        }

        #endregion InfoTitle

        #region ContainerInfo

        /// <summary>
        /// The container block appears only in the full layout; in the small layout this flag has
        /// no effect.
        /// </summary>
        public bool ShowContainerBlock
        {
            get { return showContainerBlock; }
            set { showContainerBlock = value; Invalidate(); }
        }

        public int ContainerRowCount
        {
            get { return rowCount; }
            set { rowCount = value; Invalidate(); }
        }

        public StatusbarContainerInfoType ContainerInfo
        {
            get { return containerInfo; }
            set { containerInfo = value; Invalidate(); }
        }

        public bool ShowContainerTimer
        {
            get { return showContainerTimer; }
            set { showContainerTimer = value; Invalidate(); }
        }

        public bool ContainerTimerLocked
        {
            get { return containerTimerLocked; }
            set { containerTimerLocked = value; Invalidate(); }
        }

        public int ContainerTimer
        {
            get { return containerTimer; }
            set { containerTimer = value; Invalidate(); }
        }

        /// <summary>
        /// Third line of the container block. Its width is measured in bold even when drawn
        /// regular, so toggling DefaultActionIsBold does not shift the block.
        /// </summary>
        public string DefaultAction
        {
            get { return defaultAction; }
            set { defaultAction = value; Invalidate(); }
        }

        public Icon DefaultActionIcon
        {
            get { return defaultActionIcon; }
            set { defaultActionIcon = value; Invalidate(); }
        }

        public bool DefaultActionIsBold
        {
            get { return defaultActionIsBold; }
            set { defaultActionIsBold = value; Invalidate(); }
        }

        #endregion ContainerInfo

        /// <summary>
        /// Switches to a single-line layout: no program icon, no container block, 16 pixel message
        /// icons, and browse clicks are not raised by the mouse.
        /// </summary>
        public bool SmallStatusbar
        {
            get { return smallStatusbar; }
            set { smallStatusbar = value; Invalidate(); }
        }

        public Color IdentificationColor
        {
            get { return identificationColor; }
            // Rebuilds the pens because penIdentification and penIdentificationAlpha are built
            // from this color.
            set { identificationColor = value; SelectColorStyle(); Invalidate(); }
        }

        public bool UseIdentificationColor
        {
            get { return useIdentificationColor; }
            set { useIdentificationColor = value; SelectColorStyle(); Invalidate(); }
        }

        public bool HideContainerButtons
        {
            get { return hideContainerButtons; }
            set { hideContainerButtons = value; Invalidate(); }
        }

        /// <summary>
        /// Two cases. While attention is rolling in or shown, a new non-empty text replaces the
        /// visible text at once, and an empty one pushes the counter past the limit so the next
        /// tick leaves the attention view. Otherwise, the text is stored and the counter is forced
        /// past the limit so the next tick acts, unless old and new texts are both empty. Example:
        /// in ShowRegular, setting "X" gives counter 101; the next tick raises it to 102, which
        /// exceeds 100, so the attention layer starts rolling in.
        /// </summary>
        public string Attention
        {
            get { return txtAttention; }
            set
            {
                if ((rolling == RollingState.RollingToAttention) || (rolling == RollingState.ShowAttention))
                {
                    txtAttention = value;
                    if (!string.IsNullOrEmpty(txtAttention))
                    {
                        txtRollingAttention = value;
                        Invalidate();
                    }
                    else
                    {
                        rollingCounter = changeDuration + 1;
                    }
                }
                else if (!(string.IsNullOrEmpty(txtAttention) && string.IsNullOrEmpty(value)))
                {
                    txtAttention = value;
                    rollingCounter = changeDuration + 1;
                }
            }
        }

        /// <summary>
        /// Mirrors Attention for the information layer. While information is rolling in or shown,
        /// an empty value makes the next tick move on; otherwise any change forces the next tick to
        /// act.
        /// </summary>
        public string Information
        {
            get { return txtInformation; }
            set
            {
                if ((rolling == RollingState.RollingToInformation) || (rolling == RollingState.ShowInformation))
                {
                    txtInformation = value;
                    if (!string.IsNullOrEmpty(txtInformation))
                    {
                        txtRollingInformation = value;
                        Invalidate();
                    }
                    else
                    {
                        rollingCounter = changeDuration + 1;
                    }
                }
                else if (!(string.IsNullOrEmpty(txtInformation) && string.IsNullOrEmpty(value)))
                {
                    txtInformation = value;
                    rollingCounter = changeDuration + 1;
                }
            }
        }

        /// <summary>
        /// Selects a flat look: the background is cleared with bgColor instead of the gradient, and
        /// DrawRoundedRectangle fills plain rectangles without an outline.
        /// </summary>
        public bool UseMetro
        {
            get
            {
                return useMetro;
            }
            set
            {
                useMetro = value;
                SelectColorStyle();
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the icon for the ssl certification warning. Best is a icon with a resolution of 16x16px
        /// </summary>
        public Icon IconSSL { get; set; }
        /// <summary>
        /// Gets or sets the icon for the attention message. Icons for resolution between 16x16px and 48x48px are needed
        /// </summary>
        public IconSet IconAttention { get; set; }
        /// <summary>
        /// Gets or sets the icon for the information message. Icons for resolution between 16x16px and 48x48px are needed
        /// </summary>
        public IconSet IconInfo { get; set; }
        /// <summary>
        /// Gets or sets the icon for the refresh button in the container. Icon with a resolution of 16x16px is needed
        /// </summary>
        public Icon IconRefresh { get; set; }
        /// <summary>
        /// Gets or sets the icon in stop mode for the refresh button in the container. Icon with a resolution of 16x16px is needed
        /// </summary>
        public Icon IconRefreshStopped { get; set; }
        /// <summary>
        /// Gets or sets the icon for the show previous container button. Icon with a resolution of 44x44px is needed
        /// </summary>
        public Icon IconBack { get; set; }
        /// <summary>
        /// Gets or sets the icon for the show next container button. Icon with a resolution of 44x44px is needed
        /// </summary>
        public Icon IconNext { get; set; }
        /// <summary>
        /// Gets or sets the icon for the row count. Icon with a resolution of 16x16px is needed
        /// </summary>
        public Icon IconRowCount { get; set; }
        /// <summary>
        /// Gets or sets the icon for the first container of the resultlist. Icon with a resolution of 16x16px is needed
        /// </summary>
        public Icon IconFirst { get; set; }

        #endregion Properties

        #region Methoden

        /// <summary>
        /// Suggests a height for the current font and layout. The small layout uses one text line
        /// plus half of it, for example 16 + 8 = 24. The full layout uses the larger of IconHeight
        /// + 12 and the three-line text height + 6, for example IconHeight 32 gives 44, but a 45
        /// pixel text block gives 51.
        /// </summary>
        public int GetPreferredControlHeight(int IconHeight)
        {
            int height = 0;
            if (smallStatusbar)
            {
                height = TextRenderer.MeasureText("1", this.Font).Height;
                height += height / 2;
            }
            else
            {
                height = IconHeight + 10 + 2;
                var height2 = TextRenderer.MeasureText("1" + Environment.NewLine + "2" + Environment.NewLine + "3", this.Font).Height + 6;
                if (height2 > height) height = height2;
            }
            return height;
        }

        /// <summary>
        /// Simulates a browse button press from code. The enum's numeric value becomes the selected
        /// index, which OnPaint draws as pressed when it is 0 or 1, and the event is raised even in
        /// the small layout or with the buttons hidden.
        /// </summary>
        public void PerformBrowseButtonClick(BrowseButtonType button)
        {
            selected = (int)button;
            Invalidate();
            OnBrowseButtonClicked(new BrowseButtonClickedEventArgs(button));
        }

        /// <summary>
        /// Advances the message state machine by one step per tick. From ShowRegular, attention is
        /// preferred over information. From a shown message the cycle alternates to the other
        /// message if it has text, and returns to regular only when the shown message is cleared
        /// and the other is empty. An incoming layer always starts at Height, so it slides in from
        /// below while the outgoing one moves up and out.
        /// </summary>
        private void rollingTimer_Tick(object sender, EventArgs e)
        {
            switch (rolling)
            {
                case RollingState.ShowRegular:
                    // The only place the counter advances on its own.
                    rollingCounter++;
                    if (rollingCounter > changeDuration)
                    {
                        rollingCounter = 0;
                        if (txtAttention.Length > 0)
                        {
                            offsetYAttention = Height;
                            txtRollingAttention = txtAttention;
                            rolling = RollingState.RollingToAttention;
                        }
                        else if (txtInformation.Length > 0)
                        {
                            offsetYInformation = Height;
                            txtRollingInformation = txtInformation;
                            rolling = RollingState.RollingToInformation;
                        }
                    }
                    break;
                case RollingState.RollingToAttention:
                    // All three offsets move together, so the outgoing and the incoming layer
                    // scroll as one strip.
                    offsetYRegular -= offsetYMovement;
                    offsetYAttention -= offsetYMovement;
                    offsetYInformation -= offsetYMovement;
                    Invalidate();
                    // Snap to 0 because the step does not divide the height: with Height 50, after
                    // 19 ticks the offset is 50 - 52.25 = -2.25, which becomes 0.
                    if (offsetYAttention <= 0)
                    {
                        offsetYAttention = 0;
                        rolling = RollingState.ShowAttention;
                    }
                    break;
                case RollingState.ShowAttention:
                    // The tick does not raise the counter in this state, so a change comes only
                    // from a setter pushing it past the limit or from a mouse click dismissing the
                    // message.
                    if (rollingCounter > changeDuration)
                    {
                        rollingCounter = 0;
                        if (txtInformation.Length > 0)
                        {
                            offsetYInformation = Height;
                            txtRollingInformation = txtInformation;
                            rolling = RollingState.RollingToInformation;
                        }
                        else if (txtAttention.Length == 0)
                        {
                            offsetYRegular = Height;
                            rolling = RollingState.RollingToRegular;
                        }
                    }
                    break;
                case RollingState.RollingToInformation:
                    offsetYRegular -= offsetYMovement;
                    offsetYAttention -= offsetYMovement;
                    offsetYInformation -= offsetYMovement;
                    Invalidate();
                    if (offsetYInformation <= 0)
                    {
                        offsetYInformation = 0;
                        rolling = RollingState.ShowInformation;
                    }
                    break;
                case RollingState.ShowInformation:
                    if (rollingCounter > changeDuration)
                    {
                        rollingCounter = 0;
                        if (txtAttention.Length > 0)
                        {
                            offsetYAttention = Height;
                            txtRollingAttention = txtAttention;
                            rolling = RollingState.RollingToAttention;
                        }
                        else if (txtInformation.Length == 0)
                        {
                            offsetYRegular = Height;
                            rolling = RollingState.RollingToRegular;
                        }
                    }
                    break;
                case RollingState.RollingToRegular:
                    offsetYRegular -= offsetYMovement;
                    offsetYAttention -= offsetYMovement;
                    offsetYInformation -= offsetYMovement;
                    Invalidate();
                    if (offsetYRegular <= 0)
                    {
                        offsetYRegular = 0;
                        rolling = RollingState.ShowRegular;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shrinks the bounds by the pen width rounded up, so the outline falls inside the given
        /// rectangle; with a 1 pixel pen a 44x44 rectangle becomes 42x42. The line caps are set on
        /// the pen passed in, so the shared pen keeps them.
        /// </summary>
        private void DrawRoundedRectangle(Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Brush FillBrush)
        {
            int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width), provider: NumberFormatInfo.InvariantInfo);
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;
            if (useMetro)
            {
                gfx.FillRectangle(FillBrush, Bounds);
                return;
            }
            using (GraphicsPath gfxPath = new GraphicsPath())
            {
                // AddArc takes the arc's bounding box, so CornerRadius acts as the corner
                // diameter. The four arcs run clockwise from the top-left corner at 180 degrees,
                // and CloseAllFigures joins them with straight edges.
                gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
                gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
                gfxPath.CloseAllFigures();
                gfx.FillPath(FillBrush, gfxPath);
                gfx.DrawPath(DrawPen, gfxPath);
            }
        }

        /// <summary>
        /// Draws one browse button. Hover takes precedence over press, a pressed button shifts its
        /// icon by 1 pixel to look pushed in, and a button entirely outside the control's width is
        /// skipped.
        /// </summary>
        private void DrawButton(Graphics g, bool highlighted, bool selected, int x, int y, int width, int height, Icon image)
        {
            Color fg;

            int fx = 0;
            int fy = 0;

            if ((x + buttonWidth > 0) && (x < Width))
            {
                if (highlighted)
                {
                    fg = fgSelected;
                    DrawRoundedRectangle(g, new Rectangle(x, y, width, height), 8, penButtonHighlight, brushButtonHighlight);
                }
                else if (selected)
                {
                    fx = 1;
                    fy = 1;
                    fg = fgSelected;
                    DrawRoundedRectangle(g, new Rectangle(x, y, width, height), 8, penButtonSelected, brushButtonSelected);
                }
                else
                {
                    fg = fgNormal;
                }

                int xpos, ypos;

                // Centers the icon inside buttonWidth and buttonHeight rather than the width and
                // height parameters, so OnPaint sets buttonHeight before calling this; for example
                // a 32 pixel icon in a 44 pixel button gets a 6 pixel inset.
                xpos = (int)(buttonWidth / 2.0 - image.Width / 2.0);
                ypos = (int)(buttonHeight / 2.0 - image.Height / 2.0);

                g.DrawIcon(image, new Rectangle(x + fx + xpos, y + fy + ypos, image.Width, image.Height));
            }
        }

        /// <summary>
        /// Draws the regular layer from left to right using t as the x cursor, shifted vertically
        /// by offsetYRegular. The container block then covers the right part at a fixed position,
        /// the two message layers follow at their own offsets, and the top border is drawn last.
        /// Because of this order, regular text running under the container block is painted over,
        /// and the messages stop where the block begins.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Size size;
            Rectangle rect;
            string txt;
            int t = 5;
            int y = (int)offsetYRegular;
            int containerBlockStart;

            Graphics gfx = e.Graphics;

            if (useMetro)
            {
                gfx.Clear(bgColor);
            }
            else
            {
                gfx.FillRectangle(brushBackground, this.ClientRectangle);
            }

            if (!smallStatusbar)
            {
                // The program icon is centered vertically and moves with the regular layer; its
                // rectangle is stored without the press offset for the mouse hit tests.
                if (pgmIcon != null)
                {
                    int posX = 0;
                    int posY = 0;
                    // With a 32 pixel icon the cursor goes from 5 to 10 before the icon and to 10
                    // + 32 + 5 = 47 after it.
                    t += 5;

                    if (programIconState == 1)
                    {
                        posX++;
                        posY++;
                    }

                    programIconRectangle = new Rectangle(t, (int)Math.Round(Height / 2.0 - pgmIcon.Height / 2.0, 0) + (int)offsetYRegular, pgmIcon.Width, pgmIcon.Height);
                    gfx.DrawIcon(pgmIcon, t + posX, (int)Math.Round(Height / 2.0 - pgmIcon.Height / 2.0, 0) + (int)offsetYRegular + posY);
                    t += pgmIcon.Width + 5;
                }
            }

            if (smallStatusbar)
            {
                if (txtTitle1.Length > 0)
                {
                    txt = txtTitle1;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    // Advancing by the title width minus 2 pulls the value closer to its title;
                    // columns are separated by 15 pixels.
                    t += size.Width - 2;
                }
                txt = txtInfo1;
                size = TextRenderer.MeasureText(txt, this.Font);
                rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                t += size.Width + 15;
            }
            else
            {
                if (txtTitle1.Length > 0 || txtTitle2.Length > 0 || txtTitle3.Length > 0)
                {
                    // The three titles form one three-line block, centered vertically over the
                    // full height by VerticalCenter.
                    txt = txtTitle1 + Environment.NewLine + txtTitle2 + Environment.NewLine + txtTitle3;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width - 2;
                }

                // Draws the lines one at a time so the SSL icon can sit in front of the chosen
                // line. The line step is twoLinesHeight - textH, for example 30 - 15 = 15.
                // lineOffsetY centers the three-line block, for example (50 - 45) / 2 = 2 in a 50
                // pixel bar, and iconOffsetY centers the icon on its line. maxWidth keeps the
                // widest line, including the icon shift, to advance the cursor.
                if (ssl)
                {
                    int textH = TextRenderer.MeasureText("1", this.Font).Height;
                    int twoLinesHeight = TextRenderer.MeasureText("1" + Environment.NewLine + "2", this.Font).Height;
                    int threeLinesHeight = TextRenderer.MeasureText("1" + Environment.NewLine + "2" + Environment.NewLine + "3", this.Font).Height;
                    int iconOffsetY = textH / 2 - IconSSL.Height / 2;
                    int lineOffsetY = Height / 2 - threeLinesHeight / 2;
                    int maxWidth = 0;
                    int iconGap = 1;

                    int lineWidth = TextRenderer.MeasureText(txtInfo1, this.Font).Width;
                    int iconOffsetX;
                    if (sslLine == 1)
                    {
                        iconOffsetX = IconSSL.Width + iconGap;
                        gfx.DrawIcon(IconSSL, new Rectangle(t + 1, lineOffsetY + y + iconOffsetY, IconSSL.Width, IconSSL.Height));
                    }
                    else
                    {
                        iconOffsetX = 0;
                    }
                    rect = new Rectangle(new Point(t + iconOffsetX, lineOffsetY + y), new Size(lineWidth, textH));
                    TextRenderer.DrawText(gfx, txtInfo1, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);
                    lineOffsetY += twoLinesHeight - textH;
                    lineWidth += iconOffsetX;
                    if (lineWidth > maxWidth) maxWidth = lineWidth;

                    lineWidth = TextRenderer.MeasureText(txtInfo2, this.Font).Width;
                    if (sslLine == 2)
                    {
                        iconOffsetX = IconSSL.Width + iconGap;
                        gfx.DrawIcon(IconSSL, new Rectangle(t + 1, lineOffsetY + y + iconOffsetY, IconSSL.Width, IconSSL.Height));
                    }
                    else
                    {
                        iconOffsetX = 0;
                    }
                    rect = new Rectangle(new Point(t + iconOffsetX, lineOffsetY + y), new Size(lineWidth, textH));
                    TextRenderer.DrawText(gfx, txtInfo2, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);
                    lineOffsetY += twoLinesHeight - textH;
                    lineWidth += iconOffsetX;
                    if (lineWidth > maxWidth) maxWidth = lineWidth;

                    lineWidth = TextRenderer.MeasureText(txtInfo3, this.Font).Width;
                    if (sslLine == 3)
                    {
                        iconOffsetX = IconSSL.Width + iconGap;
                        gfx.DrawIcon(IconSSL, new Rectangle(t + 1, lineOffsetY + y + iconOffsetY, IconSSL.Width, IconSSL.Height));
                    }
                    else
                    {
                        iconOffsetX = 0;
                    }
                    rect = new Rectangle(new Point(t + iconOffsetX, lineOffsetY + y), new Size(lineWidth, textH));
                    TextRenderer.DrawText(gfx, txtInfo3, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);
                    lineWidth += iconOffsetX;
                    if (lineWidth > maxWidth) maxWidth = lineWidth;

                    t += maxWidth + 15;
                }
                else
                {
                    // Without SSL the first column is one three-line string, drawn the same way as
                    // the title blocks.
                    txt = txtInfo1 + Environment.NewLine + txtInfo2 + Environment.NewLine + txtInfo3;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width + 15;
                }
            }

            if (smallStatusbar)
            {
                if (txtTitle4.Length > 0)
                {
                    txt = txtTitle4;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width - 2;
                }
                txt = txtInfo4;
                size = TextRenderer.MeasureText(txt, this.Font);
                rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                t += size.Width + 15;
            }
            else
            {
                if (txtTitle4.Length > 0 || txtTitle5.Length > 0 || txtTitle6.Length > 0)
                {
                    txt = txtTitle4 + Environment.NewLine + txtTitle5 + Environment.NewLine + txtTitle6;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width - 2;
                }

                txt = txtInfo4 + Environment.NewLine + txtInfo5 + Environment.NewLine + txtInfo6;
                size = TextRenderer.MeasureText(txt, this.Font);
                rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                t += size.Width + 15;
            }

            if (smallStatusbar)
            {
                if (txtTitle7.Length > 0)
                {
                    txt = txtTitle7;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width - 2;

                }
                txt = txtInfo7;
                size = TextRenderer.MeasureText(txt, this.Font);
                rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                // The last column adds no trailing gap because nothing else in the regular layer
                // follows it.
                t += size.Width;
            }
            else
            {
                if (txtTitle7.Length > 0 || txtTitle8.Length > 0 || txtTitle9.Length > 0)
                {


                    txt = txtTitle7 + Environment.NewLine + txtTitle8 + Environment.NewLine + txtTitle9;
                    size = TextRenderer.MeasureText(txt, this.Font);
                    rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                    TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColorLight, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    t += size.Width - 2;
                }

                txt = txtInfo7 + Environment.NewLine + txtInfo8 + Environment.NewLine + txtInfo9;
                size = TextRenderer.MeasureText(txt, this.Font);
                rect = new Rectangle(new Point(t, y), new Size(size.Width, Height));
                TextRenderer.DrawText(gfx, txt, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                t += size.Width;
            }

            // Draws the container block at y = 0 rather than at the regular offset, so it stays
            // fixed while the text beside it rolls.
            if (showContainerBlock && !smallStatusbar)
            {
                string CB_row, CB_timer, CB_type;
                int tWidth, tWidthMax, tWidthMin, tWidthTimer;

                CB_row = "";
                CB_timer = "";

                int tHeight = TextRenderer.MeasureText("1", this.Font).Height;
                int tHeight2 = TextRenderer.MeasureText("1" + Environment.NewLine + "2", this.Font).Height;
                int tHeight3 = TextRenderer.MeasureText("1" + Environment.NewLine + "2" + Environment.NewLine + "3", this.Font).Height;
                // The row label uses singular wording for exactly 1. Its width is at least that of
                // "999 Datensätze", so the block does not resize as the count changes between 0
                // and 999.
                CB_row = string.Format(rowCount == 1 ? "{0} Datensatz" : "{0} Datensätze", rowCount);
                tWidth = TextRenderer.MeasureText(CB_row, this.Font).Width;
                tWidthMax = TextRenderer.MeasureText("999 Datensätze", this.Font).Width;
                if (tWidth < tWidthMax)
                {
                    tWidth = tWidthMax;
                }
                // x offset from the text start to the refresh icon: the reserved row-label width
                // plus 10.
                tWidthTimer = tWidth + 10;
                tWidthMin = 0;
                // Reserves room for the timer text plus a 2 pixel gap, the icon and a 10 pixel
                // margin, at least as wide as "999s", so the block keeps its width while the
                // seconds count down.
                if (showContainerTimer)
                {
                    CB_timer = string.Format("{0}s", containerTimer);
                    tWidthMin = TextRenderer.MeasureText(CB_timer, this.Font).Width;
                    tWidthMin += 2 + IconRefresh.Width + 10;
                    int tWidthMinMax = TextRenderer.MeasureText("999s", this.Font).Width + 2 + IconRefresh.Width + 10;
                    if (tWidthMin < tWidthMinMax)
                    {
                        tWidthMin = tWidthMinMax;
                    }
                }
                tWidth = tWidth + tWidthMin;

                CB_type = "";
                // Only FirstRow and LastRow produce a marker text; any other value leaves the
                // middle line empty.
                switch (containerInfo)
                {
                    case StatusbarContainerInfoType.FirstRow:
                        CB_type = "Anfang";
                        break;
                    case StatusbarContainerInfoType.LastRow:
                        CB_type = "Ende";
                        break;
                }
                size = TextRenderer.MeasureText(CB_type, this.Font);
                if (size.Width > tWidth)
                {
                    tWidth = size.Width;
                }
                Font boldFont = new Font(this.Font, FontStyle.Bold);
                size = TextRenderer.MeasureText(defaultAction, boldFont);
                if (size.Width > tWidth)
                {
                    tWidth = size.Width;
                }

                // Left edge of the block: right margin 5, two 44 pixel buttons with a 1 pixel gap,
                // the text width, a 5 pixel gap and 25 pixels for the icons left of the text.
                // Example: Width 800 and tWidth 200 give 800 - 5 - 44 - 1 - 44 - 200 - 5 - 25 =
                // 476.
                containerBlockStart = Width - buttonSpaceRight - buttonWidth - buttonSpace - buttonWidth - tWidth - 5 - 25;

                rect = new Rectangle(new Point(containerBlockStart, 0), new Size(Width - containerBlockStart, Height));

                if (useMetro)
                {
                    gfx.FillRectangle(brushBackgroundColor, rect);
                }
                else
                {
                    gfx.FillRectangle(brushBackground, rect);
                }

                // Buttons fill the height minus 5 pixels at the top and bottom, for example 54 -
                // 10 = 44.
                buttonY = 5;
                buttonHeight = Height - buttonY * 2;
                if (!hideContainerButtons)
                {
                    // With Width 800 the back button starts at 800 - 5 - 44 - 1 - 44 = 706 and the
                    // next button at 751.
                    buttonX = Width - buttonSpaceRight - buttonWidth - buttonSpace - buttonWidth;
                    DrawButton(gfx, highlighted == 0, selected == 0, buttonX, buttonY, buttonWidth, buttonHeight, IconBack);
                    DrawButton(gfx, highlighted == 1, selected == 1, buttonX + buttonWidth + buttonSpace, buttonY, buttonWidth, buttonHeight, IconNext);
                }
                else
                {
                    // With the buttons hidden the text moves against the right edge;
                    // DoHoverSelectButton returns early, so this buttonX is never hit-tested.
                    buttonX = this.Width;
                }

                // With the buttons shown this lands 25 pixels right of containerBlockStart,
                // leaving room for the row, marker and action icons drawn to the left of the text.
                int CBtStart = buttonX - tWidth - 5;
                // Top of the three container lines, centered vertically as one three-line block.
                int CBtv = Height / 2 - tHeight3 / 2;

                rect = new Rectangle(new Point(CBtStart, CBtv), new Size(tWidth, tHeight));
                TextRenderer.DrawText(gfx, CB_row, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);
                gfx.DrawIcon(IconRowCount, new Rectangle(CBtStart - IconRowCount.Width - 3, CBtv + (tHeight / 2 - IconRowCount.Height / 2), IconRowCount.Width, IconRowCount.Height));

                if (showContainerTimer)
                {
                    int posX = 0;
                    int posY = 0;

                    Icon icon;
                    if (containerTimerLocked)
                    {
                        icon = IconRefreshStopped;
                    }
                    else
                    {
                        icon = IconRefresh;
                    }
                    // The timer text is placed after IconRefresh's width even when the stopped
                    // icon is drawn, so both icons are expected to be the same width.
                    rect = new Rectangle(new Point(CBtStart + tWidthTimer + IconRefresh.Width + 2, CBtv), new Size(tWidth, tHeight));
                    TextRenderer.DrawText(gfx, CB_timer, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);

                    if (timerState == 1)
                    {
                        posX++;
                        posY++;
                    }

                    gfx.DrawIcon(icon, new Rectangle(CBtStart + tWidthTimer + posX, CBtv + (tHeight / 2 - icon.Height / 2) + posY, icon.Width, icon.Height));
                    // Recorded without the press offset, so the hit area does not move while the
                    // icon is held down.
                    timerRectangle = new Rectangle(CBtStart + tWidthTimer, CBtv + (tHeight / 2 - icon.Height / 2), icon.Width, icon.Height);
                }

                CBtv += tHeight2 - tHeight;
                if (CB_type.Length > 0)
                {
                    rect = new Rectangle(new Point(CBtStart, CBtv), new Size(tWidth, tHeight));
                    TextRenderer.DrawText(gfx, CB_type, this.Font, rect, fgColor, TextFormatFlags.NoPrefix);
                    if (IconFirst != null)
                    {
                        gfx.DrawIcon(IconFirst, new Rectangle(CBtStart - IconFirst.Width - 2, CBtv + (tHeight / 2 - IconFirst.Height / 2), IconFirst.Width, IconFirst.Height));
                    }
                }
                // Advances even when the marker line is empty, so the default action always sits
                // on the third line.
                CBtv += tHeight2 - tHeight;

                Font defaultActionFont = defaultActionIsBold ? boldFont : this.Font;


                rect = new Rectangle(new Point(CBtStart, CBtv), new Size(tWidth, tHeight));
                TextRenderer.DrawText(gfx, defaultAction, defaultActionFont, rect, fgColor, TextFormatFlags.NoPrefix);
                boldFont.Dispose();

                if (defaultActionIcon != null)
                {
                    gfx.DrawIcon(defaultActionIcon, CBtStart - defaultActionIcon.Width - 2, CBtv + (tHeight / 2 - defaultActionIcon.Height / 2));
                }
            }
            else
            {
                containerBlockStart = this.Width;
            }

            // The attention layer starts again at the left edge and is drawn over the regular
            // content at its own offset. When an icon is set, the full layout uses the 48 pixel
            // size and the small layout the 16 pixel size, and the text starts 15 pixels after the
            // icon.
            y = (int)offsetYAttention;
            t = 5;
            if (IconAttention != null)
            {
                Icon icon;
                if (smallStatusbar)
                {
                    icon = IconAttention.GetIconBySize(16);
                    t = icon.Width + 15;
                    gfx.DrawIcon(icon, new Rectangle(10, Height / 2 - icon.Height / 2 + (int)offsetYAttention, icon.Width, icon.Height));
                }
                else
                {
                    icon = IconAttention.GetIconBySize(48);
                    t = icon.Width + 15;
                    gfx.DrawIcon(icon, 10, 1 + Height / 2 - icon.Height / 2 + (int)offsetYAttention);
                }
            }
            rect = new Rectangle(new Point(t, y), new Size(containerBlockStart - t, Height));
            // Draws txtRollingAttention rather than txtAttention so the text stays visible while
            // sliding out after being cleared. The text may wrap, but it ends at
            // containerBlockStart so it never covers the container block.
            TextRenderer.DrawText(gfx, txtRollingAttention, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);

            // Information layer, laid out like the attention layer but at its own offset.
            y = (int)offsetYInformation;
            t = 5;
            if (IconInfo != null)
            {
                Icon icon;
                if (smallStatusbar)
                {
                    icon = IconInfo.GetIconBySize(16);
                    t = icon.Width + 15;
                    gfx.DrawIcon(icon, new Rectangle(10, Height / 2 - icon.Height / 2 + (int)offsetYInformation, icon.Width, icon.Height));
                }
                else
                {
                    icon = IconInfo.GetIconBySize(48);
                    t = icon.Width + 15;
                    gfx.DrawIcon(icon, 10, 1 + Height / 2 - icon.Height / 2 + (int)offsetYInformation);
                }
            }

            rect = new Rectangle(new Point(t, y), new Size(containerBlockStart - t, Height));
            TextRenderer.DrawText(gfx, txtRollingInformation, this.Font, rect, fgColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);

            // Two-line top border, dark over light, drawn last so no layer covers it.
            gfx.DrawLine(penBackground1, 0, 0, Width, 0);
            gfx.DrawLine(penBackground2, 0, 1, Width, 1);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The background gradient is built from ClientRectangle, so a new size needs new
            // brushes.
            SelectColorStyle();
            Invalidate();
        }

        /// <summary>
        /// While a message is rolling in or shown, its full text becomes the tooltip; in any other
        /// state the tooltips are removed.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            switch (rolling)
            {
                case RollingState.ShowInformation:
                case RollingState.RollingToInformation:
                    if (!string.IsNullOrEmpty(txtInformation))
                    {
                        toolTip.SetToolTip(this, txtInformation);
                    }
                    break;
                case RollingState.ShowAttention:
                case RollingState.RollingToAttention:
                    if (!string.IsNullOrEmpty(txtAttention))
                    {
                        toolTip.SetToolTip(this, txtAttention);
                    }
                    break;
                default:
                    toolTip.RemoveAll();
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Every move disarms the pending click and re-arms it only while the pointer is still
            // over a button with the left button held, so dragging off a button before releasing
            // cancels the click.
            sendClickOnMouseUp = false;

            if (e.Button == MouseButtons.Left)
            {
                // State 1 means pressed. Without the left button, state 2 is used, which gives the
                // browse buttons a hover look and the two icons none.
                DoHoverSelectTimerIcon(e.X, e.Y, 1);
                DoHoverSelectProgramIcon(e.X, e.Y, 1);
                if (DoHoverSelectButton(e.X, e.Y, 1))
                {
                    sendClickOnMouseUp = true;
                    // Button 0 (back) maps to BrowseDown and button 1 (next) to BrowseUp.
                    pressedButton = selected == 0 ? BrowseButtonType.BrowseDown : BrowseButtonType.BrowseUp;
                }
            }
            else
            {
                DoHoverSelectTimerIcon(e.X, e.Y, 2);
                DoHoverSelectProgramIcon(e.X, e.Y, 2);
                DoHoverSelectButton(e.X, e.Y, 2);
            }
            return;
        }

        /// <summary>
        /// Besides tracking presses like OnMouseMove, a press of any mouse button that is not over
        /// a browse button dismisses a fully shown message and starts rolling to the other message,
        /// or back to regular if it is empty.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            bool invalidate = false;
            base.OnMouseDown(e);
            sendClickOnMouseUp = false;
            if (e.Button == MouseButtons.Left)
            {
                DoHoverSelectTimerIcon(e.X, e.Y, 1);
                DoHoverSelectProgramIcon(e.X, e.Y, 1);
                invalidate = DoHoverSelectButton(e.X, e.Y, 1);
                if (invalidate == true)
                {
                    sendClickOnMouseUp = true;
                    pressedButton = selected == 0 ? BrowseButtonType.BrowseDown : BrowseButtonType.BrowseUp;
                }
            }
            else
            {
                DoHoverSelectTimerIcon(e.X, e.Y, 2);
                DoHoverSelectProgramIcon(e.X, e.Y, 2);
                invalidate = DoHoverSelectButton(e.X, e.Y, 2);
            }
            if (!invalidate)
            {
                if (rolling == RollingState.ShowAttention)
                {
                    // Cleared through the field so the Attention setter's counter logic is
                    // bypassed; txtRollingAttention is kept, so the text scrolls out instead of
                    // vanishing.
                    txtAttention = "";
                    if (txtInformation.Length > 0)
                    {
                        offsetYInformation = Height;
                        rolling = RollingState.RollingToInformation;
                    }
                    else
                    {
                        offsetYRegular = Height;
                        rolling = RollingState.RollingToRegular;
                    }
                    // Restarts the wait so the next automatic switch counts from the moment of
                    // dismissal.
                    rollingCounter = 0;
                }
                else if (rolling == RollingState.ShowInformation)
                {
                    txtInformation = "";
                    if (txtAttention.Length > 0)
                    {
                        offsetYAttention = Height;
                        rolling = RollingState.RollingToAttention;
                    }
                    else
                    {
                        offsetYRegular = Height;
                        rolling = RollingState.RollingToRegular;
                    }
                    rollingCounter = 0;
                }
            }

            return;
        }

        /// <summary>
        /// Releases the icon press looks first. An armed browse press then raises
        /// BrowseButtonClicked, except in the small layout or with the buttons hidden. Otherwise
        /// the release point is tested, edges included, against the timer rectangle and then the
        /// program icon rectangle from the last paint, and the first match raises its event.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            DoHoverSelectProgramIcon(e.X, e.Y, 0);
            DoHoverSelectTimerIcon(e.X, e.Y, 0);
            if (sendClickOnMouseUp)
            {
                sendClickOnMouseUp = false;
                if ((!smallStatusbar) && (!hideContainerButtons))
                {
                    OnBrowseButtonClicked(new BrowseButtonClickedEventArgs(pressedButton));
                }
            }
            else
            {
                if ((showContainerTimer) && (!smallStatusbar))
                {

                    if (e.X >= timerRectangle.X && e.X <= timerRectangle.X + timerRectangle.Width)
                    {
                        if (e.Y >= timerRectangle.Y && e.Y <= timerRectangle.Y + timerRectangle.Height)
                        {
                            OnTimerClicked(new EventArgs());
                            return;
                        }

                    }
                }
                if ((pgmIcon != null) && (!smallStatusbar))
                {

                    if (e.X >= programIconRectangle.X && e.X <= programIconRectangle.X + programIconRectangle.Width)
                    {
                        if (e.Y >= programIconRectangle.Y && e.Y <= programIconRectangle.Y + programIconRectangle.Height)
                        {
                            OnProgramIconClicked(new EventArgs());
                            return;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Drops hover and press visuals when the pointer leaves, and always removes the tooltips.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (highlighted != -1 || selected != -1)
            {
                highlighted = -1;
                selected = -1;
                programIconState = 0;
                timerState = 0;
                this.Invalidate();
            }
            toolTip.RemoveAll();
        }
        #endregion Methoden

        #region Events
        public event EventHandler<BrowseButtonClickedEventArgs> BrowseButtonClicked;

        /// <summary>
        /// Raised from OnMouseUp and PerformBrowseButtonClick; with no subscribers nothing happens.
        /// </summary>
        protected void OnBrowseButtonClicked(BrowseButtonClickedEventArgs e)
        {
            if (this.BrowseButtonClicked != null)
            {
                this.BrowseButtonClicked(this, e);
            }
        }

        public event EventHandler<EventArgs> TimerClicked;

        /// <summary>
        /// Raised when a release lands on the refresh icon in the full layout with the timer shown.
        /// </summary>
        protected void OnTimerClicked(EventArgs e)
        {
            if (this.TimerClicked != null)
            {
                this.TimerClicked(this, e);
            }
        }

        public event EventHandler<EventArgs> ProgramIconClicked;

        /// <summary>
        /// Raised when a release lands on the program icon in the full layout.
        /// </summary>
        protected void OnProgramIconClicked(EventArgs e)
        {
            if (this.ProgramIconClicked != null)
            {
                this.ProgramIconClicked(this, e);
            }
        }

        #endregion Events

        #region ProgramIconHover

        /// <summary>
        /// Sets the program icon's press state: state 1 pressed, state 2 (hover) treated like 0,
        /// because the icon has no hover look. Outside the icon, in the small layout or with no
        /// icon the state is 0, and the control is repainted only when the state actually changes.
        /// </summary>
        private bool DoHoverSelectProgramIcon(int x, int y, int state)
        {
            int outState = 0;
            bool invalidate = false;
            if (state == 2)
            {
                state = 0;
            }
            if ((pgmIcon != null) && (!smallStatusbar))
            {
                if (x >= programIconRectangle.X && x <= programIconRectangle.X + programIconRectangle.Width)
                {
                    if (y >= programIconRectangle.Y && y <= programIconRectangle.Y + programIconRectangle.Height)
                    {
                        outState = state;
                    }
                }
            }

            if (outState != programIconState)
            {
                programIconState = outState;
                Invalidate();
            }
            return invalidate;
        }
        #endregion ProgramIconHover

        #region TimerHover

        /// <summary>
        /// Same as the program icon version but for the refresh icon, and active only while the
        /// timer is shown in the full layout.
        /// </summary>
        private bool DoHoverSelectTimerIcon(int x, int y, int state)
        {
            int outState = 0;
            bool invalidate = false;
            if (state == 2)
            {
                state = 0;
            }
            if ((showContainerTimer) && (!smallStatusbar))
            {
                if (x >= timerRectangle.X && x <= timerRectangle.X + timerRectangle.Width)
                {
                    if (y >= timerRectangle.Y && y <= timerRectangle.Y + timerRectangle.Height)
                    {
                        outState = state;
                    }
                }
            }

            if (outState != timerState)
            {
                timerState = outState;
                Invalidate();
            }
            return invalidate;
        }

        #endregion TimerHover

        #region ButtonsHover

        /// <summary>
        /// Hit-tests the browse buttons against the last painted layout. Pixels up to buttonX +
        /// buttonWidth belong to button 0 and pixels from buttonX + buttonWidth + buttonSpace to
        /// button 1, so with buttonX 706, x from 706 to 750 is back and 751 to 795 is next. State 1
        /// marks the button pressed and any other state marks it hovered. It repaints only on a
        /// change and returns true when the point is over a button.
        /// </summary>
        private bool DoHoverSelectButton(int x, int y, int state)
        {
            int newHighlighted = -1, newSelected = -1;
            bool invalidate = false;

            if (hideContainerButtons)
                return false;

            if (x >= buttonX && y >= buttonY && x <= buttonX + buttonWidth * 2 + buttonSpace && y <= buttonY + buttonHeight)
            {
                if (x <= buttonX + buttonWidth)
                {
                    invalidate = true;
                    if (state == 1)
                    {
                        newHighlighted = -1;
                        newSelected = 0;
                    }
                    else
                    {
                        newHighlighted = 0;
                        newSelected = -1;
                    }
                }
                else if (x >= buttonX + buttonWidth + buttonSpace)
                {
                    invalidate = true;
                    if (state == 1)
                    {
                        newHighlighted = -1;
                        newSelected = 1;
                    }
                    else
                    {
                        newHighlighted = 1;
                        newSelected = -1;
                    }
                }
            }

            if (highlighted != newHighlighted || selected != newSelected)
            {
                highlighted = newHighlighted;
                selected = newSelected;

                Invalidate();
            }
            return invalidate;
        }
        #endregion ButtonsHover

        #region ColorStyle
        /// <summary>
        /// Rebuilds the brushes and pens from the current system colors, so a theme change shows up
        /// after the next resize or color property change. It returns early at zero size because a
        /// LinearGradientBrush cannot be built from an empty rectangle.
        /// </summary>
        private void SelectColorStyle()
        {
            if (this.Width == 0 || this.Height == 0)
                return;

            // Solid brushes replace the gradient button brushes from the constructor once the
            // control has a size.
            brushButtonHighlight = new SolidBrush(SystemColors.GradientActiveCaption);
            brushButtonSelected = new SolidBrush(SystemColors.GradientActiveCaption);
            bgColor = SystemColors.Control;
            brushBackgroundColor = new SolidBrush(bgColor);

            // Vertical gradient across the whole client area, Control at the top and ControlDark
            // at the bottom; the container block reuses it so its background matches.
            brushBackground = new LinearGradientBrush(this.ClientRectangle, SystemColors.Control, SystemColors.ControlDark, 90F);
            penBackground1 = new Pen(SystemColors.ControlDark);
            penBackground2 = new Pen(SystemColors.Control);

            fgColor = SystemColors.ControlText;
            fgColorLight = SystemColors.ControlDarkDark;
            penColor = new Pen(fgColor);
            penColorLight = new Pen(fgColorLight);

            penIdentification = new Pen(IdentificationColor);
            // Alpha 85 of 255 makes this pen about one third opaque.
            penIdentificationAlpha = new Pen(Color.FromArgb(85, IdentificationColor));
        }
        #endregion ColorStyle

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // the timer survives a recreated handle (RecreateHandle), so messages keep scrolling in
            if (rollingTimer != null && !RecreatingHandle)
            {
                // Once the handle is really gone the timer is unhooked and released, so messages
                // no longer roll even if a new handle is created later.
                rollingTimer.Tick -= new EventHandler(rollingTimer_Tick);
                rollingTimer.Dispose();
                rollingTimer = null;
            }

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Releasing the container also disposes the tooltip and, if it was not released already
        /// with the handle, the rolling timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
