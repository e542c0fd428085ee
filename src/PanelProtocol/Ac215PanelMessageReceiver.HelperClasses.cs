/*
 * Nested helpers of the panel message receiver. Each holds its state in public fields, which must
 * be set before use, and exposes a predicate or factory method for LINQ queries such as Any or
 * Select. Every class validates its license in its static constructor.
 */
using AccessControlNetworks;
using Cards2;
using Employees;
using Licensing3;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PanelProtocol
{
  internal sealed partial class Ac215PanelMessageReceiver : PanelNetworkBase<BaseAcProtocolMessage, NetworkInfo, Brarenix.Musketeer.Server.Panel, PanelInfo, ByteBuffer>
  {
    private sealed partial class LicenseGuard
    {
      static LicenseGuard() => LicenseManager.Validate(typeof (LicenseGuard));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class CameraRecordFilter
    {
      public List<int> lstRecord;
      public Func<CameraViTraxInfo, bool> CameraFilter;

      internal bool HasMatchingRecord(CameraViTraxInfo cam)
      {
        // A new matcher is made for each camera. The result is true when any id in lstRecord
        // equals cam.ID: with {3, 7} and ID 7 it is true, and with an empty list it is false.
        Ac215PanelMessageReceiver.CameraIdMatcher matcher = new Ac215PanelMessageReceiver.CameraIdMatcher();
        matcher.Camera = cam;
        return this.lstRecord.Any<int>(new Func<int, bool>(matcher.MatchesCameraId));
      }

      static CameraRecordFilter() => LicenseManager.Validate(typeof (CameraRecordFilter));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class CameraIdMatcher
    {
      public CameraViTraxInfo Camera;

      /// <summary>
      /// Camera must be assigned before this is used as a predicate.
      /// </summary>
      internal bool MatchesCameraId(int id) => id == this.Camera.ID;

      static CameraIdMatcher() => LicenseManager.Validate(typeof (CameraIdMatcher));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class PanelIdFilter
    {
      public int pnlid;

      internal bool MatchesPanel(PanelMessage pnl) => pnl.ID == this.pnlid;

      static PanelIdFilter() => LicenseManager.Validate(typeof (PanelIdFilter));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class ReceivedText
    {
      public string str;

      internal bool ContainsText(string answer)
      {
        // Matching ignores case under the current culture: "Status OK" contains "ok". An empty
        // answer gives index 0 and therefore true.
        return this.str.IndexOf(answer, StringComparison.CurrentCultureIgnoreCase) != -1;
      }

      static ReceivedText() => LicenseManager.Validate(typeof (ReceivedText));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class DownloadContext
    {
      public DownloadInfo info;

      internal bool MatchesDownloadPanel(Brarenix.Musketeer.Server.Panel pnl)
      {
        // Selects the panel whose ID equals the download's IdPanel.
        return ((BaseEntityInfo) pnl.Info).ID == this.info.IdPanel;
      }

      internal EmployeeEntry CreateEmployeeEntry(EmployeeInfo t)
      {
        // Binds the employee to the download's panel.
        return new EmployeeEntry(t, this.info.IdPanel);
      }

      internal CardEntry CreateCardEntry(int crd)
      {
        // The card is built with the DownloadInfo's own ID rather than IdPanel, set to true and
        // with no reader format.
        return new CardEntry(new CardInfo(crd, ((BaseEntityInfo) this.info).ID), true, (ReaderFormatInfo) null);
      }

      static DownloadContext() => LicenseManager.Validate(typeof (DownloadContext));
    }

    [LicenseProvider(typeof (LicenseKeyProvider))]
    private sealed class EmployeeGroupMapper
    {
      public IGrouping<int, DownloadInfo> info;
      public Func<KeyValuePair<int, EmployeeInfo>, EmployeeEntry> Selector;

      internal EmployeeEntry CreateGroupEntry(KeyValuePair<int, EmployeeInfo> t)
      {
        // The panel ID comes from the group key, so all entries in one group share the same panel.
        return new EmployeeEntry(t.Value, this.info.Key);
      }

      static EmployeeGroupMapper() => LicenseManager.Validate(typeof (EmployeeGroupMapper));
    }
  }
}
