/*
 * Shows one or two lines of buttons, each standing for one block of a list. The labels are either
 * given or built as zone ranges from an item count and a block size. The parameterized constructor
 * builds the labels, sets visibility, lays the buttons in equal grid columns and highlights the
 * starting selection. A click highlights its button and raises BlockIdxIdxChanged with the block
 * index and the item count of that block.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dradetro.UI_UserControls
{
    public partial class Block : UserControl
    {
        //Parameterized control Block Start stop width ItemsLenBlock
        private Button[]? BlkIdx = null;
        /// <summary>
        /// Number of buttons, equal to the label count.
        /// </summary>
        private int MaxIdx;
        private List<string>? list = null;
        private int BlockWidth = 80;
        private int ItemsLenBlock = 8;
        /// <summary>
        /// Total item count split into blocks; it stays zero unless the caller passes one.
        /// </summary>
        private int ItemsLen = 0;
        private bool IsTwoLines = false;
        private int CtrlWidth ;
        // Event which is called when selection is changed
        public event BlockIdx? BlockIdxIdxChanged;

        public Block() { }

        public void BlockContent(int Idx,string text)
        {
            // Indexes at or above MaxIdx are ignored.
            if (Idx < MaxIdx)
                BlkIdx[Idx].Content = text;
        }
        public void IsEnableSet(int Idx,bool IsEnabled)
        {
            BlkIdx[Idx].IsEnabled = IsEnabled;
        }
        public bool IsEnableSet(int Idx)
        {
            return BlkIdx[Idx].IsEnabled;
        }

        // Parameterized constructor
        public Block(List<string> _list, bool _IsTwoLines = false,bool _IsZoneBlock = false,int _Width = 550,int _ItemsLen = 0, int _ItemsLenBlock = 8, bool IsVisible = true,int SelIdx = 0)
        {
            IsTwoLines = _IsTwoLines;
            CtrlWidth = _Width;
            Width = _Width;
            if (!_IsZoneBlock)
                list = _list;
            else
            {
                List<string> zns = new List<string>();
                if (_ItemsLen > 0)
                {
                    // cnt counts only full blocks and is used just to keep one line when there are
                    // four or fewer.
                    int cnt = _ItemsLen / _ItemsLenBlock;
                    int len = _ItemsLen;
                    int iCnt = 0;
                    // Each pass labels one block and takes one block size off len, so 20 items in
                    // blocks of 8 give Zones 1 - 8, Zones 9 - 16 and Zones 17 - 20, with len
                    // ending at -4.
                    do
                    {   if (len > 0) {
                            int StZ = iCnt * _ItemsLenBlock + 1;
                            // When the block's first zone equals Core.Env.Dat.max_zones, the label
                            // names that single zone.
                            if(Core.Env.Dat.max_zones == StZ)
                                zns.Add("Zone " + (StZ).ToString());
                            else if (len > _ItemsLenBlock)
                                zns.Add("Zones " + (StZ).ToString()+"  - " + ((iCnt + 1) * _ItemsLenBlock).ToString());
                            else
                                zns.Add("Zones " + (StZ).ToString()+" - " + _ItemsLen.ToString());
                            iCnt++;
                            len -= _ItemsLenBlock;
                        }
                    } while (len > 0);
                    if (IsTwoLines && cnt <=4)                 
                        IsTwoLines = false;
                }
                list = zns;
            }
            MaxIdx = list.Count;
            BlkIdx = new Button[MaxIdx];
            ItemsLenBlock = _ItemsLenBlock;
            ItemsLen  = _ItemsLen;
            // The control is hidden when asked, or when all items fit in one block, leaving
            // nothing to choose.
            if (!IsVisible || ItemsLen > 0 && ItemsLen <= ItemsLenBlock)
                this.IsVisible = false;
            InitializeComponent();
            // one button per block, on one line (two when IsTwoLines), Tag = block index
            int perLine = Math.Max(1, IsTwoLines ? (MaxIdx + 1) / 2 : MaxIdx);
            int width = CtrlWidth / perLine;      // the buttons on a line share the Block's width, a column each
            // With width 550 and three buttons, each column is 183 and each button 179 wide; with
            // IsTwoLines and five buttons, perLine is 3.
            BaseGrid.ColumnDefinitions = new ColumnDefinitions(string.Join(",", Enumerable.Repeat(width, perLine)));
            for (int i = 0; i < MaxIdx; i++)
            {
                // i / perLine is 0 or 1, so second-line buttons go to grid row 3.
                BlkIdx[i] = Utils.UI.Button((i / perLine) * 3, i % perLine, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, list[i], i);
                BlkIdx[i].Width = width - 4;
                BlkIdx[i].Click += IO_Click;
            }
            ButtonHighlightSelection(SelIdx);           
        }
        // Implementation of the Button Click Event
        private  void IO_Click(object? sender, RoutedEventArgs e)
        {
            // The block index is read back from the button's Tag.
            int idx = (int)(((Button)(sender)).Tag);
            // The clicked block holds what is left after the earlier blocks, capped at the block
            // size: for 20 items in blocks of 8, index 2 gives 4 and index 0 gives 8.
            int Result = ItemsLen - idx * ItemsLenBlock;
            if (Result >= ItemsLenBlock)
                Result = ItemsLenBlock;
            ButtonHighlightSelection(idx);           
            if (BlockIdxIdxChanged != null)
                BlockIdxIdxChanged(idx, Result);
        }
        // To Highlight the selected Block
        public void ButtonHighlightSelection(int SelIdx)
        {
            // Every button is repainted, so only the selected one stays orange; an index outside
            // the range leaves all of them gray.
            for (int i = 0; i < MaxIdx; i++)
    {
                if (i == SelIdx)
                {
                    BlkIdx[i].Background = Brushes.DarkOrange;
                }
                else
                {
                    BlkIdx[i].Background = Avalonia.Media.Brushes.Gray;
                }
            }
        }
    }



}
