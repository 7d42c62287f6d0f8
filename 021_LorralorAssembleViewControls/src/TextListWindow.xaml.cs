/*
 * Shows a dialog of 16 fixed rows, each a text box paired with a number input. Initialize first
 * gathers the named controls into two parallel lists, blanks every row, then fills the first rows
 * from the given strings. Each filled row's number is its 1-based position. Clicking OK copies
 * every text box, including blank ones, into Values and closes the dialog with a true result.
 */
namespace Lorralor.Assemble.View.Controls {
    using System.Windows;
	using System.Collections.Generic;
	using DevComponents.WpfEditors;
	using System.Windows.Controls;
	using DevComponents.WpfRibbon;
    using Lorralor.Assemble.ViewModel.Common;
    using ControllerInitialization;

    /// <summary>
    /// Interaction logic for TextListWindow.xaml
    /// </summary>
    public partial class TextListWindow :AdvWindow{
		/// <summary>
		/// The two lists run in parallel, so index i in each is row i+1. They stay empty until
		/// Initialize calls SetReference.
		/// </summary>
		private List<TextBox> uiTextBoxList = new List<TextBox>();
		private List<DoubleInput> uiNumberList = new List<DoubleInput>();
		/// <summary>
		/// Stays null until OK is clicked, so a cancelled dialog leaves Values null.
		/// </summary>
		private string[] values;

		public TextListWindow() {
			InitializeComponent();
            Globals.AddResource(Resources, "VLView.xwd");
            Globals.AddResource(Resources, "VLVM.xwd");

			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			this.Loaded += Window_Loaded;
			this.DataContext = this;
		}

		#region Method

		/// <summary>
		/// Initialization
		/// </summary>
		public void Initialize(string[] list) {
			// SetReference must run first, because ClearInputValue only walks controls already in
			// the lists.
			SetReference();
			ClearInputValue();

			if(list != null) {
				for(int i = 0; i < list.Length; i++) {
					// For {"A","B"}, row 1 gets "A" and number 1, row 2 gets "B" and number 2, and
					// rows 3–16 stay blank. A list with more than 16 entries makes the list
					// indexer throw ArgumentOutOfRangeException.
					SetInputValue(i + 1, list[i], uiTextBoxList[i], uiNumberList[i]);
				}
			}
		}



		/// <summary>
		/// 화면의 TextBox, NumberBox의 Reference를 가지기 위한 함수
		/// </summary>
		private void SetReference() {
			// Clearing first keeps a repeated Initialize from adding each control twice.
			uiTextBoxList.Clear();
			uiNumberList.Clear();

			uiTextBoxList.Add(TB_Text1);
			uiTextBoxList.Add(TB_Text2);
			uiTextBoxList.Add(TB_Text3);
			uiTextBoxList.Add(TB_Text4);
			uiTextBoxList.Add(TB_Text5);
			uiTextBoxList.Add(TB_Text6);
			uiTextBoxList.Add(TB_Text7);
			uiTextBoxList.Add(TB_Text8);
			uiTextBoxList.Add(TB_Text9);
			uiTextBoxList.Add(TB_Text10);
			uiTextBoxList.Add(TB_Text11);
			uiTextBoxList.Add(TB_Text12);
			uiTextBoxList.Add(TB_Text13);
			uiTextBoxList.Add(TB_Text14);
			uiTextBoxList.Add(TB_Text15);
			uiTextBoxList.Add(TB_Text16);

			uiNumberList.Add(NI_Number1);
			uiNumberList.Add(NI_Number2);
			uiNumberList.Add(NI_Number3);
			uiNumberList.Add(NI_Number4);
			uiNumberList.Add(NI_Number5);
			uiNumberList.Add(NI_Number6);
			uiNumberList.Add(NI_Number7);
			uiNumberList.Add(NI_Number8);
			uiNumberList.Add(NI_Number9);
			uiNumberList.Add(NI_Number10);
			uiNumberList.Add(NI_Number11);
			uiNumberList.Add(NI_Number12);
			uiNumberList.Add(NI_Number13);
			uiNumberList.Add(NI_Number14);
			uiNumberList.Add(NI_Number15);
			uiNumberList.Add(NI_Number16);
		}

		/// <summary>
		/// 값 입력하기 위한 함수
		/// </summary>
		private void SetInputValue(int count, string inputText, TextBox textBox, DoubleInput doubleInput) {
			textBox.Text = inputText;
			// The number shown is the row position passed in by Initialize, not anything parsed
			// from the text.
			doubleInput.Value = count;
		}

		/// <summary>
		/// 입력 값을 초기화 하기 위한 함수
		/// </summary>
		private void ClearInputValue() {
			foreach(var uiText in uiTextBoxList) { uiText.Text = string.Empty; }
			// Null leaves the number input empty rather than showing 0.
			foreach(var uiNumber in uiNumberList) { uiNumber.Value = null; }
		}
		#endregion

		#region Event
		private void Window_Loaded(object sender, RoutedEventArgs e) => this.Icon = Application.Current.MainWindow.Icon;

		public string[] Values {
			get { return values; }
			set { values = value; }
		}

		/// <summary>
		/// 입력된 값을 가져오기 위한 함수
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e) {
			// Holds 16 entries after Initialize, or none if Initialize never ran. The number
			// inputs are not read back.
			Values = new string[uiTextBoxList.Count];
			for(int i = 0; i < uiTextBoxList.Count; i++) {
				Values[i] = uiTextBoxList[i].Text;
			}
			// Setting DialogResult makes ShowDialog return true, which tells the caller to read
			// Values.
			DialogResult = true;
			Close();
		}
		#endregion
	}
}
