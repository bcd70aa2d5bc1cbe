/*
 * Checks that the main frame opens visible, with no start-up message recorded by the shared
 * harness and two flow charts loaded.
 */
using System.Windows.Forms;
using Go;
using Xunit;

namespace Tests
{
	[Collection("MainFrame")]
	public class MainFrameTests
	{
		private MainFrameHarness m_h;

		public MainFrameTests(MainFrameHarness h)
		{
			m_h = h;
		}

		[Fact]
		public void StartsWithTheExampleFileAndNoMessage()
		{
			Assert.Null(m_h.m_strShownAtStart);
			Assert.True(m_h.m_mf.Visible);
			Assert.Equal(2, DS.m_alFlowCharts.Count);
		}
	}
}
