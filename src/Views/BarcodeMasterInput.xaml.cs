using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Behaviors;

using Newtonsoft.Json;

using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Data;
using BarcodeScanner.Controls;
using BarcodeScanner.Triggers;
using BarcodeScanner.Helpers;

// マスタ入力画面
namespace BarcodeScanner.Views
{
	public partial class BarcodeMasterInput : Popup
	{
		BarcodeDatabase database;

		public Action<BarcodeModel> NewClosedEvent;
		public Action<BarcodeModel> EditClosedEvent;
		private BarcodeModel _barcodeModel;

		IList<BarcodeAddColumnModel> _lstBarcodeAddColumn = new List<BarcodeAddColumnModel>();

		public BarcodeMasterInput ()
		{
			InitializeComponent();

			if(Device.RuntimePlatform == Device.iOS)
			{
				_view.Size = PopupSize.Large;
			}
			else if(Device.RuntimePlatform == Device.Android)
			{
				_view.Size = PopupSize.Large;
			}

			// Extra fields load after the constructor returns, so they may appear after the popup
			// is shown; OK pressed before this finishes sees an empty column list.
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () => {

				// DB初期化
				database = await BarcodeDatabase.Instance;

				// 編集列のカラムを取得
				_lstBarcodeAddColumn = await database.GetBarcodeColumnAsync();

				// 〇列目からコントロール描画
				int row = 5; // CSのDefaultが5行目から初めて
				foreach (BarcodeAddColumnModel model in _lstBarcodeAddColumn)
				{					
					// 行を追加
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

					// x列目にラベルを追加
					grid.Children.Add(new Label
					{
						Text = model.ColumnName,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.End
					}, 0, row);

					// TEXTの場合はそのまま表示
					if (model.ColumnType == "TEXT")
					{
						Entry cols = new Entry
						{
							ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
							IsTextPredictionEnabled = false
						};

						grid.Children.Add(cols, 1, row);
					}
					// NUMERICの場合は数値のみ入力可能(IsNumericは非推奨のためKeyboard.Numericにしている)
					else if (model.ColumnType == "NUMERIC")
					{
						ExtendedEntryNumber colsnum = new ExtendedEntryNumber
						{
							Keyboard = Keyboard.Numeric,
							ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
							IsTextPredictionEnabled = false
						};

						colsnum.TextChanged += EntryNumeric_TextChanged;

						grid.Children.Add(colsnum, 1, row);
					}
					// DATEはx年x月x日で入力を促す
					else if (model.ColumnType == "DATE")
					{
						ExtendedEntryNumber colsdate = new ExtendedEntryNumber
						{
							Keyboard = Keyboard.Numeric,
							Placeholder = "yyyy-mm-dd",
							VerticalTextAlignment = TextAlignment.Center,
							ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
							IsTextPredictionEnabled = false
						};

						// The mask forces yyyy-mm-dd shape, e.g. typing 20240105 shows 2024-01-05.
						colsdate.Behaviors.Add(new MaskedBehavior()
						{
							Mask = "XXXX-XX-XX",
							UnMaskedCharacter = 'X'
						});
						colsdate.Triggers.Add(new EventTrigger() { Event = "TextChanged", Actions = { new DateValidationTriggerAction() } });

						grid.Children.Add(colsdate, 1, row);
					}
					row++;
				}
			});
		}

		// 編集用コンストラクタ
		public BarcodeMasterInput (BarcodeModel barcodeModel)
		{
			InitializeComponent();

			if(Device.RuntimePlatform == Device.iOS)
			{
				_view.Size = PopupSize.Large;
			}
			else if(Device.RuntimePlatform == Device.Android)
			{
				_view.Size = PopupSize.Large;
			}

			_barcodeModel = barcodeModel;
			barocde.Text = barcodeModel.Barcode;
			barcodeName.Text = barcodeModel.BarcodeName;
			category.Text = barcodeModel.Category;
			location.Text = barcodeModel.Location;
			Comment.Text = barcodeModel.Comment;

			// nullガード
			if(barcodeModel.AddInfo == null)
			{
				barcodeModel.AddInfo = "";
			}

			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () => {

				// DB初期化
				database = await BarcodeDatabase.Instance;

				// 編集列のカラムを取得
				_lstBarcodeAddColumn = await database.GetBarcodeColumnAsync();

				// AddInfo was forced non-null above; an empty string deserializes to null, hence
				// the null checks on addInfo below.
				var addInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(barcodeModel.AddInfo);

				// 〇列目からコントロール描画
				AddColumnControls(grid, 5, _lstBarcodeAddColumn, addInfo); // CSのDefaultが5行目から初めて
			});
		}

		/// <summary>
		/// The values in the custom-column rows that start at grid row lastRow, keyed by column ID.
		/// EditItemPage reads its custom columns with it too.
		/// </summary>
		internal static Dictionary<int, string> ColumnValues(Grid grid, int lastRow, IList<BarcodeAddColumnModel> columns)
		{
			// 付加情報作成(カラムID、入力した値、付加情報自体の保存Format: {"123": "50"})
			Dictionary<int, string> addValue = new Dictionary<int, string>();
			foreach (BarcodeAddColumnModel model in columns)
			{
				Console.WriteLine(string.Format("{0} {1}", model.RowNumber, model.ColumnName));
				// Extra-field values are found by grid position, not by reference: the control in
				// column 1 of row lastRow + n belongs to the n-th column model. This holds only while
				// the constructors add exactly one row per model, in the same list order, starting
				// at lastRow.
				var vControlHold = grid.Children
							.Where(c => Grid.GetRow(c) == lastRow && Grid.GetColumn(c) == 1)
							.ElementAtOrDefault(0);
				// A column whose type is not TEXT, NUMERIC or DATE gets no input control, so it is
				// left out of the saved JSON.
				if (vControlHold != null)
				{
					Console.WriteLine(((Entry)vControlHold).Text);
					// Keys are column IDs, so the JSON reads like {"123": "50"}; a null Text is
					// stored as null.
					addValue.Add(model.ID, ((Entry)vControlHold).Text);
				}
				lastRow++;
			}

			return addValue;
		}

		/// <summary>
		/// From the given grid row, one row per custom column: its name, and an entry for its type
		/// holding the stored value from addInfo (keyed by column ID; may be null). EditItemPage
		/// builds its custom columns with it too.
		/// </summary>
		internal static void AddColumnControls(Grid grid, int row, IList<BarcodeAddColumnModel> columns, Dictionary<int, string> addInfo)
		{
			foreach (BarcodeAddColumnModel model in columns)
			{					
				// 行を追加
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

				// ラベルを追加
				grid.Children.Add(new Label
				{
					Text = model.ColumnName,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End
				}, 0, row);

				// TEXTの場合はそのまま表示
				if (model.ColumnType == "TEXT")
				{
					Entry cols = new Entry();

					// 既存のカラムを表示
					if (addInfo != null && addInfo.ContainsKey(model.ID))
					{
						cols.Text = addInfo[model.ID];
					}

					grid.Children.Add(cols, 1, row);
				}
				// NUMERICの場合は数値のみ入力可能(IsNumericは非推奨のためKeyboard.Numericにしている)
				else if (model.ColumnType == "NUMERIC")
				{
					ExtendedEntryNumber colsnum = new ExtendedEntryNumber
					{
						Keyboard = Keyboard.Numeric,
						ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
						IsTextPredictionEnabled = false
					};

					// 既存のカラムを表示
					if (addInfo != null && addInfo.ContainsKey(model.ID))
					{
						colsnum.Text = addInfo[model.ID];
					}

					colsnum.TextChanged += EntryNumeric_TextChanged;

					grid.Children.Add(colsnum, 1, row);
				}
				// DATEはx年x月x日で入力を促す
				else if (model.ColumnType == "DATE")
				{
					ExtendedEntryNumber colsdate = new ExtendedEntryNumber
					{
						Keyboard = Keyboard.Numeric,
						Placeholder = "yyyy-mm-dd",
						VerticalTextAlignment = TextAlignment.Center,
						ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
						IsTextPredictionEnabled = false
					};

					// 既存のカラムを表示
					if (addInfo != null && addInfo.ContainsKey(model.ID))
					{
						colsdate.Text = addInfo[model.ID];
					}

					colsdate.Behaviors.Add(new MaskedBehavior()
					{
						Mask = "XXXX-XX-XX",
						UnMaskedCharacter = 'X'
					});
					colsdate.Triggers.Add(new EventTrigger() { Event = "TextChanged", Actions = { new DateValidationTriggerAction() } });

					grid.Children.Add(colsdate, 1, row);
				}
				row++;
			}
		}

		static void EntryNumeric_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!Settings.DecimalPoint && !string.IsNullOrWhiteSpace(e.NewTextValue))
			{
				// With DecimalPoint off, a text containing any non-digit, typed or pasted, keeps only
				// its digits. The reassignment raises TextChanged again, which then finds all digits.
				var isValid = e.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers

				((Entry)sender).Text = isValid ? e.NewTextValue : new string(e.NewTextValue.Where(char.IsDigit).ToArray());
			}
		}

		void Cancel_Clicked(object sender, EventArgs e)
		{
			// false tells the caller nothing was saved; Okay_Clicked dismisses with true.
			Dismiss(false);
		}

		async void Okay_Clicked(object sender, EventArgs e)
		{
			// Only the barcode is required, and blanks alone are none; the other master fields may
			// be saved empty or null.
			if (string.IsNullOrWhiteSpace(barocde.Text))
			{
				await Application.Current.MainPage.DisplayAlert("Barcode", "Please Input Barcode", "OK");
				return;
			}

			// 付加情報作成 (CSのDefaultが5行目から初めて)
			Dictionary<int, string> addValue = ColumnValues(grid, 5, _lstBarcodeAddColumn);

			var jsonString = JsonConvert.SerializeObject(addValue);

			// Barcode重複チェック
			database = await BarcodeDatabase.Instance;
			BarcodeModel barcodeModelTmp = await database.GetBarcodeAsync(barocde.Text.Trim());

			int retVal = 0;
			if (barcodeModelTmp == null)
			{
				// 登録
				BarcodeModel barcodeModel = new BarcodeModel()
				{
					Barcode = barocde.Text.Trim(),
					BarcodeName = barcodeName.Text,
					Category = category.Text,
					Location = location.Text,
					Comment = Comment.Text,
					AddInfo = jsonString
				};
				retVal = await database.InsertAsync(barcodeModel);

				// The value returned by InsertAsync is stored as the ID before the caller is
				// notified.
				barcodeModel.ID = retVal;
				NewClosedEvent?.Invoke(barcodeModel);
			}
			else
			{
				// 更新
				BarcodeModel barcodeModel = new BarcodeModel()
				{
					ID = barcodeModelTmp.ID,	// 更新の時はIDをつける
					Barcode = barcodeModelTmp.Barcode,
					BarcodeName = barcodeName.Text,
					Category = category.Text,
					Location = location.Text,
					Comment = Comment.Text,
					AddInfo = jsonString
				};
				retVal = await database.UpdateAsync(barcodeModel);

				EditClosedEvent?.Invoke(barcodeModel);
			}
			Dismiss(true);
		}
	}
}
