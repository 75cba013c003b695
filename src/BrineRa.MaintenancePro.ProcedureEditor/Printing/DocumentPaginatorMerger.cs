/*
 * Presents a list of document paginators as one continuous document for printing. Setting PageSize
 * passes the size to every inner paginator, recomputes each one's page count and caches the total.
 * GetPage uses those counts to map a page number onto the right inner paginator. The constructor
 * sets PageSize, so the count is ready as soon as the merger exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public sealed class DocumentPaginatorMerger : DocumentPaginator
    {
        private IList<DocumentPaginator> _DocumentPaginators;

        /// <summary>
        /// Sum of the inner page counts, refreshed only when PageSize is set.
        /// </summary>
        private int _PageCount;
        private Size _PageSize;

        public DocumentPaginatorMerger(IList<DocumentPaginator> documentPaginators, Size pageSize)
        {
            _DocumentPaginators = documentPaginators;
            PageSize = pageSize;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Subtracts each paginator's page count until the number falls inside one; e.g. with
            // counts 3 and 5, page 4 becomes page 1 of the second. A number past the end returns
            // null.
            int remainingPageNumber = pageNumber;
            DocumentPage result = null;
            foreach (var documentPaginator in _DocumentPaginators)
            {
                if (remainingPageNumber < documentPaginator.PageCount)
                {
                    result = documentPaginator.GetPage(remainingPageNumber);
                    break;
                }
                else
                {
                    remainingPageNumber -= documentPaginator.PageCount;
                }
            }
            return result;
        }

        public override bool IsPageCountValid
        {
            get
            {
                foreach (var documentPaginator in _DocumentPaginators)
                {
                    if (!documentPaginator.IsPageCountValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override int PageCount
        {
            get { return _PageCount; }
        }

        public override Size PageSize
        {
            get { return _PageSize; }
            set
            {
                _PageSize = value;
                _PageCount = 0;
                foreach (var documentPaginator in _DocumentPaginators)
                {
                    documentPaginator.PageSize = value;
                    documentPaginator.ComputePageCount();
                    _PageCount += documentPaginator.PageCount;
                }
            }
        }

        public override IDocumentPaginatorSource Source
        {
            // Reports the first inner paginator's source, so an empty list throws here.
            get { return _DocumentPaginators.First().Source; }
        }
    }
}
