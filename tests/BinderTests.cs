/*
 * Two kinds of binding are tried here. ResultScreen is a self-binding model whose view
 * ScreenBuilder.Build makes for it. Panel is a plain object bound by hand to a tree of labels
 * through a RecordingBinder. The tests check fields filled from the view, labels written only when
 * bindings are updated, click handlers added and removed, rebinding to a second view, and how path
 * names and missing names resolve.
 */
using System.Collections.Generic;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

// Job "bind a screen model to its view": a screen model binds itself to the controls under its
// root object, fills its fields, writes its labels and takes the clicks of its buttons.
public class BinderTests
{
    class ResultScreen : BaseSelfBindModel
    {
        public class Line
        {
            [BindToLabelText("NameLabel")] public string name = "empty";
            [BindGetComponent(typeof(dfPanel))] public dfPanel panel;
            [BindGetTransform] public Transform frame;
        }

        [BindGetComponent(typeof(dfLabel), "ScorePanel/Label")] public dfLabel scoreLabel;
        [BindGetGameObject("OkButton")] public GameObject okObject;
        [BindToLabelText("CaptionLabel")] public string caption = "Victory";
        /// <summary>
        /// The tests find lines[0] under the object named Line and lines[1] under Line2.
        /// </summary>
        [BindGameobjectsArray(null, "Line", 2)] public Line[] lines = new Line[2];
        public int clicks, bindsFinished;

        [BindToControlMouseDown("OkButton")]
        void OkClick(dfControl control, dfMouseEventArgs mouseEvent) { clicks++; }

        public override string GetViewObjectName() { return "Result_UIRoot"; }
        /// <summary>
        /// This counter lets the tests see each UpdateBind finish exactly one bind.
        /// </summary>
        public void Binder_OnBindFinished() { bindsFinished++; }
        public void Refresh() { _binder.UpdateAllBindings(); }
        public void Unbind() { _binder.UnbindAll(); }
    }

    [Fact]
    public void ScreenModelBindsToItsView()
    {
        EngineHost.Reset();
        var screen = new ResultScreen();
        GameObject root = ScreenBuilder.Build(screen);

        screen.UpdateBind();

        Assert.Equal(1, screen.bindsFinished);
        Assert.Same(root.transform.Find("ScorePanel/Label").GetComponent<dfLabel>(), screen.scoreLabel);
        Assert.Same(root.transform.Find("OkButton").gameObject, screen.okObject);
        Assert.Equal("Victory", ScreenBuilder.Find<dfLabel>(root, "CaptionLabel").Text);
        Assert.Same(root.transform.Find("Line2").GetComponent<dfPanel>(), screen.lines[1].panel);
        Assert.Same(root.transform.Find("Line2"), screen.lines[1].frame);
        screen.lines[1].name = "Bob";
        // Changing a field writes nothing to the view until Refresh updates the bindings.
        Assert.Equal("empty", root.transform.Find("Line2/NameLabel").GetComponent<dfLabel>().Text);
        screen.Refresh();
        Assert.Equal("Bob", root.transform.Find("Line2/NameLabel").GetComponent<dfLabel>().Text);

        dfControl ok = screen.okObject.GetComponent<dfControl>();
        Assert.True(ok.DoClick());
        Assert.Equal(1, screen.clicks);
        screen.Unbind();
        // After UnbindAll the button no longer reaches OkClick, so clicks stays at 1.
        ok.DoClick();
        Assert.Equal(1, screen.clicks);
    }

    [Fact]
    public void ModelRebindsToTheNextViewOnlyOnce()
    {
        EngineHost.Reset();
        var screen = new ResultScreen();
        GameObject oldRoot = ScreenBuilder.Build(screen);
        screen.UpdateBind();
        ResultScreen.Line line = screen.lines[0];
        Object.Destroy(oldRoot);
        EngineHost.RunFrame();

        GameObject root = ScreenBuilder.Build(screen);
        screen.UpdateBind();
        root.transform.Find("OkButton").GetComponent<dfControl>().DoClick();

        // There are two finished binds but only one click, so the handler from the destroyed view
        // does not fire along with the new one.
        Assert.Equal(2, screen.bindsFinished);
        Assert.Equal(1, screen.clicks);
        // The array element object is kept and refilled from the new view, not replaced.
        Assert.Same(line, screen.lines[0]);
        Assert.Same(root.transform.Find("Line").GetComponent<dfPanel>(), line.panel);
    }

    class RecordingBinder : UnitySmartBinder
    {
        public List<string> errors = new List<string>();
        /// <summary>
        /// Keeps each logged error for the assertions and still passes it on to the base logger.
        /// </summary>
        protected override void LogError(string error) { errors.Add(error); base.LogError(error); }
    }

    class Panel
    {
        [BindGetComponent(typeof(dfLabel), "ScorePanel/Label")] public dfLabel score;
        [BindGetComponent(typeof(dfLabel), "NoSuchLabel")] public dfLabel missing;
        [BindIgnore, BindGetComponent(typeof(dfLabel), "Label")] public dfLabel ignored;
    }

    static GameObject Add(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.AddComponent<dfLabel>();
        return go;
    }

    [Fact]
    public void PathNameResolvesUnderFirstObjectNamedAsItsHead()
    {
        EngineHost.Reset();
        var root = new GameObject("Root");
        Add(root, "Label");
        // The nested Holder/ScorePanel is created before Root's own ScorePanel. The binder takes
        // the first ScorePanel it meets, walking children in order and descending into each before
        // the next sibling, so the deeper label wins.
        GameObject inner = Add(Add(Add(root, "Holder"), "ScorePanel"), "Label");
        Add(Add(root, "ScorePanel"), "Label");
        var panel = new Panel();

        var binder = new RecordingBinder();
        Assert.True(binder.AddBind(panel, root));
        binder.UpdateAllBindings();

        Assert.Same(inner.GetComponent<dfLabel>(), panel.score);
    }

    [Fact]
    public void MissingNameIsLoggedAndSkippedAndIgnoredMemberLeftAlone()
    {
        EngineHost.Reset();
        var root = new GameObject("Root");
        Add(root, "Label");
        GameObject label = Add(Add(root, "ScorePanel"), "Label");
        var panel = new Panel();
        var binder = new RecordingBinder();

        Assert.True(binder.AddBind(panel, root));
        binder.UpdateAllBindings();

        Assert.Same(label.GetComponent<dfLabel>(), panel.score);
        Assert.Null(panel.missing);
        Assert.Null(panel.ignored);
        // Only the missing name is reported. The ignored member stays null and raises no error,
        // even though a Label child exists under Root.
        Assert.Contains(binder.errors, e => e.Contains("NoSuchLabel"));
        Assert.Single(binder.errors);
    }
}
