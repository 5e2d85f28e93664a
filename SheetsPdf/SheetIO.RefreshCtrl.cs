using System.Collections.Generic;
using Core;
using Utils;

namespace dradetro.SheetsPdf;

public partial class SheetIO
{
    // shows one actuation slot (block column col, slot relay) as its relay type reads it (Relay.ExecuteRelayCtrl):
    // Zone: flag + zone (IdxP); System: flag; Relay / Input / AuxSr: IO module or sensor (Idx) + relay, input or channel (IdxP)
    void RefreshCtrl(int col, int relay)
    {
        // Clearing init makes the SelectionChanged handlers ignore the selections set below, so a
        // redraw never writes back into Relay.cfg; it is set again at the end.
        init = false;
        // Column plus block offset gives the relay number, e.g. block 1, column 3 gives relay 11.
        int BlockIdx = col + RelayBlockIdx * RelayBlockLen;
        bool used = BlockIdx < 16;
        Relay.RelayTypeDef t = used ? Relay.cfg.RelayType[ModuleIdx, BlockIdx, relay] : Relay.RelayTypeDef.Undef;

        RelayType[col, relay].IsVisible = used;
        RelayType[col, relay].SelectedIndex = (int)t;

        RelayFlag[col, relay].IsVisible = t == Relay.RelayTypeDef.Zone || t == Relay.RelayTypeDef.System;
        RelayFlag[col, relay].ItemsSource = t == Relay.RelayTypeDef.System ? Enumeration.GetEnumList<Relay.RelayTypeSystemDef>() : Enumeration.GetEnumList<Relay.RelayTypeZoneDef>();
        RelayIdx[col, relay].IsVisible = t == Relay.RelayTypeDef.Relay || t == Relay.RelayTypeDef.Input || t == Relay.RelayTypeDef.AuxSr;
        RelayIdxP[col, relay].IsVisible = RelayIdx[col, relay].IsVisible || t == Relay.RelayTypeDef.Zone;
        // ItemsSource is replaced before the stored indexes are applied, so each index selects
        // from the list that matches the current type.
        RelayIdxP[col, relay].ItemsSource = t == Relay.RelayTypeDef.Zone ? Zone.ListZones() : t == Relay.RelayTypeDef.Input ? DigIn.ListDigialInput() : Relay.ListRelay();

        if (used)
        {
            RelayFlag[col, relay].SelectedIndex = Relay.cfg.RelayFlag[ModuleIdx, BlockIdx, relay];
            RelayIdx[col, relay].SelectedIndex = Relay.cfg.RelayIdx[ModuleIdx, BlockIdx, relay];
            RelayIdxP[col, relay].SelectedIndex = Relay.cfg.RelayIdxP[ModuleIdx, BlockIdx, relay];
        }
        init = true;
    }
}
