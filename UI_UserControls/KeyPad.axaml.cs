/*
 * An on-screen keyboard built in code. The full constructor creates a 3x10 letter block, a 3x3
 * digit block, four control keys, a space bar and a zero key, places them in BasePageGrid at
 * computed rows and columns, and wires each one to a tap handler. The handlers append to or edit
 * one shared text buffer. Each edit goes through txtChanged, which raises Changed with the text
 * and the caller's Idx. The parameterless constructor builds no buttons, so IsNumericOnly and the
 * handlers depend on the other constructor.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls;


public partial class KeyPad : UserControl
{
	// delegate with handling the change in view 
	public delegate void ChangedDelegate(string text, int idx);
	/// <summary>
	/// Raised by txtChanged after every edit. It passes the current text and Idx, so one handler
	/// can tell several edited fields apart.
	/// </summary>
	public event ChangedDelegate Changed;

	/// <summary>
	/// Letter, digit, zero and space taps are ignored once the text length reaches this value.
	/// Back, Clear and Enter do not check it.
	/// </summary>
	public int MaxLen { set { maxlen = value; } }

	public string Text
	{
		get { return thisText; }
		// Assigning Text does not raise Changed.
		set { thisText = value; }
	}
	public int Idx
	{
		get { return thisIdx; }
		set { thisIdx = value; }
	}
	public bool IsNumericOnly
	{
		get { return thisNumericOnly; }
		// When true, this disables the 30 letter keys, the space bar and Caps (ctrls[2]). The
		// digits, zero, Back, Clear and Enter stay enabled. It reads pb, Spacebar and ctrls, which
		// only the full constructor creates.
		set
		{
			thisNumericOnly = value;
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < 10; k++)
				{
					pb[j, k].IsEnabled = !thisNumericOnly;
				}
			}
			//control/letters
			Spacebar.IsEnabled = !thisNumericOnly;
			ctrls[2].IsEnabled = !thisNumericOnly;
		}
	}


	private bool UpperCase = false;
	private Button[,] pb; //letters of the keyboard
	private Button[,] num;  // num pad at the right side
	private Button[] ctrls; // Back, Clr, Caps, Enter
	private Button Spacebar, numZero; // below "ZXCVBNM" + 10 key,  numpad 0

	private bool IsEnterKey = false;
	private int thisIdx = 0;
	/// <summary>
	/// Set at the end of the full constructor. Character handlers return early while it is false.
	/// </summary>
	private bool init = false;

	// --------------------------------------------------------------
	private char[,] UpperCaseletters = new char[3, 10] {
		{ 'Q', 'W', 'E', 'R', 'T', 'Y', 'U', 'I', 'O', 'P' },
		{ 'A', 'S', 'D', 'F', 'G', 'H', 'J', 'K', 'L', '@' },
		{ 'Z', 'X', 'C', 'V', 'B', 'N', 'M', '-', '_', '.' }
	};

	private char[,] LowerCaseletters = new char[3, 10] {
		{ 'q', 'w', 'e', 'r', 't', 'y', 'u', 'i', 'o', 'p' },
		{ 'a', 's', 'd', 'f', 'g', 'h', 'j', 'k', 'l',  '@' },
		{ 'z', 'x', 'c', 'v', 'b', 'n', 'm', '-', '_',  '.' }
	};

	// --------------------------------------------------------------
	private int[,] numerics = new int[3, 3] {
		{ 7, 8, 9 },
		{ 4, 5, 6 },
		{ 1, 2, 3 }
	};

	// --------------------------------------------------------------
	string thisText = "";
	int maxlen = 30; // total number of chars of a line
	bool thisNumericOnly = false;

	// ==============================================================
	// ==============================================================

	public KeyPad()
	{
	}

	/// <summary>
	/// Row and Col are used only when parentGrid is given.
	/// </summary>
	public KeyPad(string? text, int idx = 0, bool isNumericOnly = false, bool isEnterKey = false, Grid parentGrid = null, int Row = 15, int Col = 50)
	{
		InitializeComponent();
		IsEnterKey = isEnterKey;
		Idx = idx;
		BasePageGrid = this.FindControl<Grid>("BasePageGrid");

		if (text == null)
			thisText = "";
		else
			thisText = text;
		this.Width = 800;
		this.Height = 300;

		// For example, pb[1,3] lands at column 3*3+2 = 11 and row 1*3+2 = 5.
		const int sr = 2, sc = 2, //start row & col
			  rd = 3; // rows & cols distance
		const int cd = 3; // dim of letter-keypads


		// letters
		string[] keypadClasses = new string[] { "IUser", "IBase", "IBtnKeyPadNumeric" };
		pb = new Button[3, 10];
		for (int j = 0; j < 3; j++)
		{
			for (int k = 0; k < 10; k++)
			{
				pb[j, k] = new Avalonia.Controls.Button();
				Grid.SetColumn(pb[j, k], k * cd + sc);
				Grid.SetRow(pb[j, k], j * rd + sr);
				pb[j, k].Classes.Replace(keypadClasses);
				// Encodes row*100+col, so pb[2,7] gets 207. The handlers decode it with /100 and
				// the remainder.
				pb[j, k].Tag = j * 100 + k; // will need it for rebuilding the letters
				pb[j, k].Tapped += EditZnLabelsLetter_Tapped;
				this.BasePageGrid.Children.Add(pb[j, k]);
			}
		}

		// numerical keypad
		num = new Button[3, 3];
		for (int j = 0; j < 3; j++)
		{
			for (int k = 0; k < 3; k++)
			{
				num[j, k] = new Avalonia.Controls.Button();
				// Digit columns start cd past the last letter column: pb[0,9] sits at column 29,
				// so the digit columns are 32, 35 and 38.
				Grid.SetColumn(num[j, k], (k + 1) * cd + Grid.GetColumn(pb[0, 9]));
				Grid.SetRow(num[j, k], j * rd + sr);
				num[j, k].Classes.Replace(keypadClasses);
				num[j, k].Tag = j * 100 + k;
				num[j, k].Content = numerics[j, k];
				num[j, k].Tapped += EditZnLabelsNum_Tapped; ;
				this.BasePageGrid.Children.Add(num[j, k]);
			}
		}

		// Back, Clr, Caps, Enter controls
		ctrls = new Button[4];
		for (int j = 0; j < 4; j++)
		{
			ctrls[j] = new Avalonia.Controls.Button();
			// All four control keys share column 38+3 = 41 and use rows 2, 5, 8 and 11.
			Grid.SetColumn(ctrls[j], cd + Grid.GetColumn(num[0, 2]));
			Grid.SetRow(ctrls[j], j * rd + sr);
			ctrls[j].Classes.Replace(keypadClasses);
			Grid.SetColumnSpan(ctrls[j], 8);
			ctrls[j].Width = 70;
			ctrls[j].Tag = j;
			if (j == 0) ctrls[j].Content = "<===";
			else if (j == 1) ctrls[j].Content = "Clear";
			else if (j == 2) ctrls[j].Content = "Caps";
			else
			{
				ctrls[j].Content = "Enter";
				ctrls[j].IsVisible = IsEnterKey;
			}

			ctrls[j].Tapped += EditZnLabelsCtrls_Tapped;
			this.BasePageGrid.Children.Add(ctrls[j]);
		}
		// --------------------------------------------
		Spacebar = new Avalonia.Controls.Button();
		Grid.SetColumn(Spacebar, Grid.GetColumn(pb[0, 0]));
		// Row 8+3 = 11, one step below the bottom letter row.
		Grid.SetRow(Spacebar, rd + Grid.GetRow(pb[2, 0]));
		Spacebar.Classes.Replace(keypadClasses);
		Grid.SetColumnSpan(Spacebar, 40);
		Spacebar.Width = 500;
		Spacebar.Tapped += EditZnSpacebarSpacebar_Tapped;
		this.BasePageGrid.Children.Add(Spacebar);

		numZero = new Avalonia.Controls.Button();
		Grid.SetColumn(numZero, Grid.GetColumn(num[0, 0]));
		Grid.SetRow(numZero, rd + Grid.GetRow(num[2, 0]));
		numZero.Classes.Replace(keypadClasses);
		numZero.Width = 148;
		numZero.Content = "0";
		numZero.Tapped += EditZnSpacebarnumZero_Tapped;
		this.BasePageGrid.Children.Add(numZero);

		// ---------- rebuild keyboard
		RefreshKeyboard();

		// Assigned through the property after all buttons exist, so the setter can enable or
		// disable them.
		IsNumericOnly = isNumericOnly;

		// --------------------------------------------------------------
		if (parentGrid != null)
		{
			Grid.SetColumn(this, Col);
			Grid.SetColumnSpan(this, 50);
			Grid.SetRow(this, Row);
			Grid.SetRowSpan(this, 30);
			parentGrid.Children.Add(this);
		}

		init = true;
	}

	// ==============================================================

	private void EditZnLabelsLetter_Tapped(object sender, RoutedEventArgs e)
	{
		if (!init || thisText.Length >= maxlen) return;

		Button tl = (Button)sender;
		int label_nr = (int)tl.Tag;
		// decode wich button pressed
		int i = label_nr / 100, j = label_nr - i * 100;
		// Appends the label currently shown, so the case of the character follows the Caps state.
		thisText += pb[i, j].Content?.ToString();

		txtChanged();
	}

	private void EditZnSpacebarSpacebar_Tapped(object sender, RoutedEventArgs e)
	{
		if (!init || thisText.Length >= maxlen) return;

		thisText += ' ';

		txtChanged();
	}
	private void EditZnSpacebarnumZero_Tapped(object sender, RoutedEventArgs e)
	{
		if (!init || thisText.Length >= maxlen) return;

		thisText += '0';

		txtChanged();
	}
	private void EditZnLabelsNum_Tapped(object sender, RoutedEventArgs e)
	{
		if (!init || thisText.Length >= maxlen) return;

		Button tl = (Button)sender;
		int label_nr = (int)tl.Tag;
		// decode wich button pressed
		int i = label_nr / 100, j = label_nr - i * 100;
		thisText += num[i, j].Content?.ToString();

		txtChanged();
	}

	private void EditZnLabelsCtrls_Tapped(object sender, RoutedEventArgs e)
	{
		Button tl = (Button)sender;
		int ctrl = (int)tl.Tag;
		// Back, Clr, Caps, Enter 
		if (ctrl == 0)
		{ // <==
			// On empty text Back does nothing and raises no event.
			if (thisText.Length <= 0) return;
			thisText = thisText.Remove(thisText.Length - 1);
			txtChanged();
		}
		else
		if (ctrl == 1)
		{ // clear
			thisText = "";
			txtChanged();
		}
		else
		if (ctrl == 2)
		{ // Caps
			// Only relabels the letter keys. The text stays the same and Changed is not raised.
			if (UpperCase) UpperCase = false; else UpperCase = true;
			RefreshKeyboard();
		}
		else
		{// Enter
			thisText += "\n";
			txtChanged();
		}
	}
	//========================================================

	private void RefreshKeyboard()
	{
		// ---------- rebuild keyboard
		for (int j = 0; j < 3; j++)
		{
			for (int k = 0; k < 10; k++)
			{
				if (UpperCase)
					pb[j, k].Content = UpperCaseletters[j, k];
				else
					pb[j, k].Content = LowerCaseletters[j, k];
			}
		}
	}

	private void txtChanged()
	{
		// In numeric mode an empty buffer is turned into "0" before notifying. For example, Back
		// on "5" or Clear yields "0".
		if (thisNumericOnly && thisText.Length == 0)
		{
			thisText = "0";
		}
		Changed?.Invoke(thisText, thisIdx); // check if not null handling
	}

}
