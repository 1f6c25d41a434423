/*
 * Loads an RTF file once into a WPF FlowDocument, lays it out for the printable width of the named
 * print queue, and keeps its paginator. The constructor does all of this setup, so each later
 * Print call sends the same prepared content as a new job without further loading. If no local
 * queue has the given name, construction throws.
 */
using System;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DataFormats = System.Windows.Forms.DataFormats;
using FlowDocument = System.Windows.Documents.FlowDocument;
using PrintDialog = System.Windows.Controls.PrintDialog;

namespace taldario.PDFCreator.Server.PerformanceTest.Printer
{
    internal class RtfPrinter
    {
        /// <summary>
        /// Both fields are set once in the constructor and reused by every Print call.
        /// </summary>
        private PrintDialog _printDialog;
        private DocumentPaginator _documentPaginator;

        public RtfPrinter(string printerName, string documentPath)
        {
            InitPrintDialogAndDocumentPaginator(printerName, documentPath);
        }

        private void InitPrintDialogAndDocumentPaginator(string printerName, string documentPath)
        {
            var flowDocument = new FlowDocument();

            var textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            // FileShare.Read lets other processes read the file while it loads; the stream is
            // closed once Load has copied the RTF into the document.
            using (var fileStream = File.Open(documentPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                textRange.Load(fileStream, DataFormats.Rtf);
            }

            // richTextBox.Document is this same flowDocument, so the paginator below and the width
            // settings act on the loaded content.
            var richTextBox = new RichTextBox(flowDocument);
            flowDocument.PagePadding = new Thickness(50);

            _printDialog = new PrintDialog();
            _printDialog.PrintQueue = GetPrintQueue(printerName);
            _documentPaginator = ((IDocumentPaginatorSource) richTextBox.Document).DocumentPaginator;

            // The printable width is read after the queue is assigned, so it reflects that
            // printer; a column width equal to the page width with flexible columns keeps the text
            // in a single column.
            flowDocument.PageWidth = _printDialog.PrintableAreaWidth;
            richTextBox.Document.ColumnWidth = flowDocument.PageWidth;
            richTextBox.Document.IsColumnWidthFlexible = true;
        }

        public void Print()
        {
            // The job goes straight to the assigned queue without showing a dialog, under this
            // fixed job name.
            _printDialog.PrintDocument(_documentPaginator, "Name of the Document");
        }

        private PrintQueue GetPrintQueue(string printerName)
        {
            // Only queues on the local print server are searched, and the name must match exactly
            // with ordinal, case-sensitive comparison.
            using (var printServer = new PrintServer())
            {
                var printQueues = printServer.GetPrintQueues();
                foreach (var printQueue in printQueues)
                {
                    if (printQueue.Name.Equals(printerName))
                        return printQueue;
                }
            }
            throw new Exception(string.Format("No PrintQueue with name {0} was found.", printerName));
        }
    }
}
