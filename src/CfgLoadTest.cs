/*
 * A debug panel of on-screen buttons drives an XLSConfigsContainer: Load registers TestCFG for the
 * sheet "TestSheet" and adds the Cfg/Test1.xls asset, and the other buttons look up TestCFG
 * entries by their "id" field, singly or as a comma-separated list, or call the container's two
 * link-update methods, logging each result.
 */
using UnityEngine;
using ZenriRo;

public class CfgLoadTest : MonoBehaviour {

	
	public class  TestCFG
	{
		public string id;
		public int tiParam1;
		public float tfParam2;
        public bool tbParam3;

        public TestCFG[] linkIds;
        public TestCFG linkId;
        public void OnLinksUpdate(XLSConfigsContainer cfg)
        {
            Debug.Log("Update links (idx1,idx2)="+ cfg.GetConfigs<TestCFG>("id", "idx1,idx2" ));
        }
	}

	public XLSConfigsContainer _xlsCfg= new XLSConfigsContainer();

	void Start () 
	{
	
	}

	void Update () 
	{

	}

	void OnGUI()
	{
		if(GUI.Button(new Rect(30, 30, 200, 50), "Load"))
		{
			_xlsCfg.AddSheetType("TestSheet", typeof(TestCFG));
            _xlsCfg.AddXLSAsset("Cfg/Test1.xls");
        }
		
		if(GUI.Button(new Rect(30, 100, 200, 50), "Get idx1"))
		{
            Debug.Log("idx1 = " + _xlsCfg.GetConfig<TestCFG>("id", "idx1").id);
        }

        if (GUI.Button(new Rect(30, 150, 200, 50), "Get idx1,idx2,idx3,idx5"))
        {
            Debug.Log("idx1,idx2,idx3,idx5 = " + _xlsCfg.GetConfigs<TestCFG>("id", "idx1,idx2,idx3,idx5").Length);
        }

        if (GUI.Button(new Rect(30, 200, 200, 50), "Update links"))
        {
            _xlsCfg.UpdateLinks();
        }
        if (GUI.Button(new Rect(30, 250, 200, 50), "Auto Update links"))
        {
            _xlsCfg.AutoUpdateLinks("id");
            // Reads element 0 of idx1's linkIds, so it throws unless the lookup returns an entry
            // whose linkIds array is non-null and non-empty.
            Debug.Log("idx1 links = " + _xlsCfg.GetConfig<TestCFG>("id", "idx1").linkIds[0].id);
        }    
    }
}
