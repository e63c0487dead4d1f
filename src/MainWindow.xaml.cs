using Microsoft.Office.Interop.Excel;
using elrodor.Parsers;
using elrodor.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = Microsoft.Office.Interop.Excel.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using Strings = elrodor.Resources.Strings;
using Window = System.Windows.Window;

namespace elrodor
{
    /// <summary>
    /// Lógica de intearacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //Data of QUARELIO
        private string data;
        //List of COM ports
        private string[] portsList = new string[0];

        // Data ComPort thread
        private ComPortThread comPortThread;

        // Selected ComPort Port
        string portName;

        // Placeholders
        private string PLACEHOLDER_HEADER = "$Header";
        private string PLACEHOLDER_DATA = "$Data";
        private string PLACEHOLDER_STATISTICS = "$Statistics";

        private bool showDialog = true;
 
        /// <summary>
        /// Constructor of the window. 
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Only the UI culture changes; CurrentCulture, which supplies the number-format
            // separator in WriteByColumnInExcel, keeps the machine setting.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            this.comPortThread = ComPortThread.GetInstance(this);

            // Assigning Text here raises TextTemplateChangedListener, which saves the same value
            // back to the settings.
            _tbExcelTemplateRoot.Text = elrodor.Properties.Settings.Default.TemplateRoot;
        }

        /// <summary>
        /// Parsing data from read COM.
        /// </summary>
        private void ParseData(){ 

            // Snapshot of the serial buffer taken at export time; readings that arrive later are
            // not exported.
            this.data = comPortThread.GetData();
            TemplateParser parser = new TemplateParser(data);
            
            if (!parser.IsMeasurementsEmpty())
            {
                ReplaceDataInOutputFile(parser);
            }
            else
            {
                // With no measurements the user may still export, and then only the header and
                // statistics carry content.
                MessageBoxResult result = MessageBox.Show(Strings.err_no_read_data, Strings.information, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                if (result == MessageBoxResult.Yes)
                {
                    ReplaceDataInOutputFile(parser);
                }
            }
        }

        /// <summary>
        /// Replaces data in the output file
        /// </summary>
        private void ReplaceDataInOutputFile(TemplateParser parser) {

            // Alerts and interaction are turned off so that SaveAs over an existing output file
            // does not stop for a prompt.
            Application excel = new Application();
            excel.DisplayAlerts = false;
            excel.Interactive = false;

            Workbooks workbooks = null;
            Workbook workbookPlantilla = null;
            Worksheet worksheet = null;
            bool filled = false;

            try
            {

                workbooks = excel.Workbooks;
                workbookPlantilla = workbooks.Open(TemplatePath());

                worksheet = (Worksheet)workbookPlantilla.ActiveSheet;

                // Header is filled first, then data, then statistics; each block is found by
                // searching the sheet for its placeholder, so a placeholder string must not appear
                // inside text written by an earlier block.
                FillDataInExcel<string>(parser.GetContentPlaceholderHeader(), PLACEHOLDER_HEADER, worksheet, excel, true, parser);
                FillDataInExcel<float>(parser.GetContentPlaceholderData(), PLACEHOLDER_DATA, worksheet, excel, false, parser);
                FillDataInExcel<string>(parser.GetContentPlaceholderStatistics(), PLACEHOLDER_STATISTICS, worksheet, excel, false, parser);
                filled = true;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(Strings.err_workbook + "\n" + Strings.err_message + ex.Message);
                // Clearing showDialog suppresses the success box at the end; ExportData sets it
                // back to true before each export.
                this.showDialog = false;
            }
            finally
            {
                try
                {
                    // The Workbooks collection is released before SaveAs; this is fine because
                    // workbookPlantilla is its own COM reference and stays usable.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                    workbooks = null;
                    // Only a fully filled workbook is saved, so a failed export leaves the
                    // existing output file as it was.
                    if (filled)
                    {
                        workbookPlantilla.SaveAs(OutputPath(), XlFileFormat.xlOpenXMLWorkbook
                                            , Type.Missing, Type.Missing, false, false, XlSaveAsAccessMode.xlNoChange,
                                              Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(Strings.err_workbook + "\n" + Strings.err_message + ex.Message);
                    this.showDialog = false;
                }
                finally
                {
                    // Always close the workbook
                    if (workbookPlantilla != null)
                    {
                        workbookPlantilla.Close(false, null, null);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(workbookPlantilla);
                        workbookPlantilla = null;
                    }

                    // The Application object is released without calling Quit, so ending the Excel
                    // process depends on the forced collection below.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    excel = null;
                    
                    if (worksheet != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
                        worksheet = null;
                    }

                    // The forced collection and finalizer wait let the runtime callable wrappers
                    // drop their references, which Excel needs before its process can exit.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            // Any step that sets showDialog to false, including a missing placeholder in
            // FillDataInExcel, hides the success message, yet the workbook may still have been
            // saved.
            if (this.showDialog)
            {
                MessageBox.Show(Strings.advice_successfull, Strings.information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Writes one list item per row, starting at the placeholder cell and moving down. T is not
        /// used in the body, so the data block is written as strings split into cells just like
        /// statistics.
        /// </summary>
        private void FillDataInExcel<T>(List<String> dataList, string placeholder, Worksheet worksheet, Application excel, bool isHeader, TemplateParser parser)
        {
            Range allUsedRange = worksheet.UsedRange;
            // Partial match on formulas, so "$Data" also matches inside a cell such as "$Data2";
            // the first match searching by rows wins.
            Range placeholderCell = allUsedRange.Find(placeholder, Type.Missing, XlFindLookIn.xlFormulas, XlLookAt.xlPart, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, false, false);
            int placeholderCellRow = 0;
            int placeholderCellColumn = 0;
            try
            {
                // Find returns null when the placeholder is absent; reading Row then throws, and
                // that is how a missing placeholder is detected.
                placeholderCellRow = placeholderCell.Row;
                placeholderCellColumn = placeholderCell.Column;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(Strings.err_placeholder_missing + placeholder);
                this.showDialog = false;
                return;
            }
            if (dataList.Count == 0)
            {
                // An empty list still clears the placeholder cell, so the placeholder text does
                // not remain in the output.
                worksheet.Cells[placeholderCellRow, placeholderCellColumn].value = string.Empty;
            }
            else
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Header lines are written whole into one cell, except offset lines, which are
                    // split into columns like data lines.
                    if (isHeader && !parser.IsOffset(dataList[i]))
                    {
                        WriteByRowInExcel(dataList[i], worksheet, placeholderCellRow, placeholderCellColumn);
                    }
                    else
                    {
                        WriteByColumnInExcel(dataList[i], worksheet, placeholderCellRow, placeholderCellColumn, parser);
                    }
                    // The row advances once per item, so every item takes exactly one row below
                    // the placeholder, overwriting what the template has there.
                    placeholderCellRow++;
                }
            }
        }

        private void WriteByRowInExcel(string data, Worksheet worksheet, int row, int column) {
            
            worksheet.Cells[row, column].value = data;

        }

        private void WriteByColumnInExcel(string data, Worksheet worksheet, int row, int column, TemplateParser parser) {

            bool hasLimits = parser.HasLimits();

            string[] split = parser.SplitByEmptySpace(data);

            // When limits are present, a three-part measurement line gets a blank fourth cell, so
            // later tokens line up with lines that have more parts.
            if (hasLimits && split.Length == 3 && parser.IsMeasurement(split[0]))
            {
                List<string> resultadoLista = new List<string>(split);
                resultadoLista.Insert(3, " ");
                split = resultadoLista.ToArray();
            }

            //Format type of double 2 decimals
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // With a "." separator this gives "0.00", so 3.14159 is displayed as 3.14 while the
            // cell keeps the full value.
            string currentFormatDigits = "0" + decimalSeparator + "00";

            for (int i = 0; i < split.Length; i++)
            {
                
                if (parser.IsANumber(split[i]))
                {
                    // Parsed with the invariant culture, so the gauge text must use "." as the
                    // decimal point whatever the machine culture is.
                    double doubleValue = Double.Parse(split[i], CultureInfo.InvariantCulture);
                    worksheet.Cells[row, column + i].value = doubleValue;

                    worksheet.Cells[row, column + i].NumberFormat = currentFormatDigits;
                }
                else
                {
                    worksheet.Cells[row, column + i].value = split[i];
                }
            }
            
        }


        /// <summary>
        /// Returns the template path.
        /// </summary>
        /// <returns></returns>
        private string TemplatePath()
        {
            return elrodor.Properties.Settings.Default.TemplateRoot;
        }

        /// <summary>
        /// Returns the output path.
        /// </summary>
        /// <returns></returns>
        private string OutputPath()
        {
            return elrodor.Properties.Settings.Default.OutputRoot;
        }

        /// <summary>
        /// If the file exists return true, otherwise false. 
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool ExistsPath(string filePath) {
            return System.IO.File.Exists(filePath);
        }

        /// <summary>
        /// Comprueba si dado un path el archivo está abierto, en ese caso devuelve true, en caso contrario, devuelve false. 
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool IsFileOpen(string filePath)
        {
            bool isOpen = false;
            try
            {
                // An exclusive open fails when another process holds the file, for example Excel.
                // Any other failure, such as a missing file or no access, is also reported as
                // open.
                using (System.IO.Stream s = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                    s.Close();
            }
            catch (Exception e)
            {
                isOpen = true;
            }
            return isOpen;
        }

        /// <summary>
        /// Si el path termina en .xlsx, funciona correctamente y devuelve true, en caso de error o no pertenecer a la lista de extensiones, 
        /// devuelve false.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool IsCorrectPath(string filePath)
        {
            bool isCorrectPath = false;
            try
            {
                // Case-sensitive comparison, so an upper-case extension is rejected.
                if (elrodor.Resources.Constants.excel_extension == System.IO.Path.GetExtension(filePath))
                {
                    isCorrectPath = true;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(Strings.err_output_path);
            }
            return isCorrectPath;
        }

        /// <summary>
        /// Checks if the format of given file is similar to the format. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="format"></param>
        public bool IsRightFormat(string path, string format) {
            return System.IO.Path.GetExtension(path) == format;
        }

        /// <summary>
        /// Updates the text in the UI. 
        /// </summary>
        /// <param name="data"></param>
        public void UpdateDisplayedData(string data)
        {
            // Use the Dispatcher to update the UI
            Dispatcher.Invoke(() =>
            {
                _data.Text = data;
                _data.ScrollToEnd();
            });
        }


        //--------- CALLBACKS ---------

        /// <summary>
        /// Close current window. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Choose template file by selecting a file with the prefix of .xlt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChooseTemplate(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            //Limit files with excel extension
            dialog.Filter = elrodor.Resources.Constants.filter_template;
            dialog.CheckFileExists = true;

            var currentOutputPath = this.TemplatePath();
            if (!String.IsNullOrEmpty(currentOutputPath))
            {
                dialog.InitialDirectory = System.IO.Path.GetDirectoryName(currentOutputPath);
            }

            // Show the dialog and check the selected file
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //Save the new Template Path
                elrodor.Properties.Settings.Default.TemplateRoot = dialog.FileName;
                elrodor.Properties.Settings.Default.Save();

                _tbExcelTemplateRoot.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Save the change of Template Path. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextTemplateChangedListener(object sender, EventArgs e)
        {
            //Save the new Template Path
            elrodor.Properties.Settings.Default.TemplateRoot = _tbExcelTemplateRoot.Text;
            elrodor.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// When 'Export to Excel' button is clicked, by selecting a file, the 'Output Path' will be updated and all the rules will be appliend on given
        /// information. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportData(object sender, RoutedEventArgs e)
        {
            this.showDialog = true;
            OpenFileDialog dialog = new OpenFileDialog();

            //Limit files with excel extension
            dialog.Filter = elrodor.Resources.Constants.filter_excel;
            // The user may name a file that does not exist yet; CheckPaths creates it.
            dialog.CheckFileExists = false;

            var currentOutputPath = this.OutputPath();

            // An empty display is the only precondition checked before a path is chosen; the
            // serial buffer itself is read later.
            if (String.IsNullOrEmpty(_data.Text)){
                ShowErrorMessage(Strings.err_no_data);
            }
            else
            {
                if (!String.IsNullOrEmpty(currentOutputPath))
                {
                    dialog.InitialDirectory = System.IO.Path.GetDirectoryName(currentOutputPath);
                }

                // Show the dialog and check the selected file
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    elrodor.Properties.Settings.Default.OutputRoot = dialog.FileName;
                    elrodor.Properties.Settings.Default.Save();

                    this.CheckPaths();
                }
            }
        }


        /// <summary>
        /// Clear all data from the screen and buffer. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear(object sender, RoutedEventArgs e)
        {
            _data.Text = "";
            comPortThread.ClearData();
        }

        /// <summary>
        /// Occurs when the file is being exported. 
        /// </summary>
        private void CheckPaths() {
            
            // Checks run in order and stop at the first failure, so only one error is shown per
            // export.
            if (!ExistsPath(this.TemplatePath())){
                ShowErrorMessage(Strings.err_template_path);
            }
            else if (!IsCorrectPath(this.OutputPath())){
                ShowErrorMessage(Strings.err_output_path);
            }
            else if(!IsRightFormat(this.OutputPath(), elrodor.Resources.Constants.excel_extension))
            {
                ShowErrorMessage(Strings.err_output_format);
            }
            else if (!IsRightFormat(this.TemplatePath(), elrodor.Resources.Constants.template_extension_xlt))
            {
                ShowErrorMessage(Strings.err_template_format);
            }
            else if (!ExistsPath(this.OutputPath()))
            {
                try
                {
                    // An empty file is created first so the later SaveAs target exists; if
                    // creation fails the error is shown but parsing still goes ahead.
                    using (System.IO.FileStream fs = new System.IO.FileStream(this.OutputPath(), System.IO.FileMode.Create))
                    {
                        fs.Close();
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(Strings.err_create_file + "\n" + Strings.err_message + ex.Message);
                }
                this.ParseData();
            }
            else{
                
                // Both files must be free before export, because Excel opens the template and
                // overwrites the output.
                if (IsFileOpen(this.TemplatePath()) || IsFileOpen(this.OutputPath()))
                {
                    ShowErrorMessage(Strings.err_open_file);
                }
                else
                {
                    this.ParseData();
                }
            }
        }

        /// <summary>
        /// Loaded the ComboBox and then it selects the last COM port if it exists in the actual ports, if not, it selects the default. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            //Reload the Port list
            this.ReloadPortList(sender, e);

            string lastPortSelected = elrodor.Properties.Settings.Default.LastComPort;

            //Check if the current Port exist if not checks the last port selected, if not checks if the last port selected exist
            // if not it picks the first port of the list. 
            if (this.portName != null && this._comboBoxPorts.Items.IndexOf(this.portName) >= 0)
            {
                _comboBoxPorts.SelectedIndex = _comboBoxPorts.Items.IndexOf(this.portName);
            }
            else if (lastPortSelected != null && this._comboBoxPorts.Items.IndexOf(lastPortSelected) >= 0) {
                _comboBoxPorts.SelectedIndex = _comboBoxPorts.Items.IndexOf(lastPortSelected);
            }
            else
            {
                // With no ports, index 0 does not exist on an empty list, and the combo box ends
                // up with no selection.
                _comboBoxPorts.SelectedIndex = 0;
            }
        }


        /// <summary>
        /// When the selection of COM Port it changes the current port. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            var selectedItem = comboBox.SelectedItem as string;

            // A reload clears the selection first; that null item keeps the current and last port.
            if (selectedItem == null)
            {
                return;
            }

            //Save last Port Selected in the config file
            elrodor.Properties.Settings.Default.LastComPort = selectedItem;
            elrodor.Properties.Settings.Default.Save();
            
            this.portName = selectedItem;

            // Each selection change reopens the port.
            this.comPortThread.OpenPort(this.portName);
        }

        /// <summary>
        /// Returns all the port name list. 
        /// </summary>
        /// <returns></returns>
        private string[] GetSortedPortNames() {
            string[] currentPortList = System.IO.Ports.SerialPort.GetPortNames();
            // Ordinal sort, so "COM10" comes before "COM2".
            Array.Sort(currentPortList);
            return currentPortList;
        }

        /// <summary>
        /// Returns the port name that is being selected. If none of them has been selected, returns by defect COM1. 
        /// </summary>
        /// <returns></returns>
        private string GetPortNameSelected() {
            if (this._comboBoxPorts.SelectedValue == null)
            {
                // Falls back to COM1 when nothing is selected, even if no such port exists.
                return "COM1";
            }
            else
            {
                return this._comboBoxPorts.SelectedValue.ToString();
            }
        }

        /// <summary>
        /// Obtains all the port that are connected to the PC and charge them again to the port list. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReloadPortList(object sender, RoutedEventArgs e)
        {
            // Replacing ItemsSource clears the selection, which raises SelectionChanged with a
            // null item.
            this.portsList = GetSortedPortNames();
            _comboBoxPorts.ItemsSource = this.portsList;
        }

        /// <summary>
        /// Show menu informing about the error. 
        /// </summary>
        /// <param name="message"></param>
        private void ShowErrorMessage(String message) {
            MessageBox.Show(message, Strings.error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }


    }
}
