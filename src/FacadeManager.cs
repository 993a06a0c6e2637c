/*
 * Lazily created singleton tree root on whose value facade instances are registered by type.
 * Startup runs setup, which builds the XML data and the two load-event items. It then runs
 * setupTwo, which signs in through a web service facade if the tree has one and otherwise calls
 * KickStart.StartTwo at once. Afterwards the root forwards GUI drawing to the screen facade and
 * broadcasts level and bundle load events to its children. On quit, it sends pre-save and
 * post-save events around writing the whole tree as XML.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorroNor
{
	public class FacadeManager : TreeItem
	{
	    public static FacadeManager _instance;
	    public static KickStart kickStart;

	    private XMLData XmlData;

	    public FacadeManager()
	    {
	    }
	    public static FacadeManager Instance
	    {
	        get
	        {
	            return createInstance();
	        }
	    }

	    public static FacadeManager createInstance()
	    {
	        // Created on first access; setup must still run before events or XML data are used.
	        if( _instance == null )
	        {
	            _instance = new FacadeManager();
	        }

	        return _instance;
	    }

	    public TreeItem PreSaveEvent { get{ return preSaveEvent; } set{ preSaveEvent = value; } }
	    public TreeItem PostSaveEvent { get{ return postSaveEvent; } set{ postSaveEvent = value; } }
	    public XMLData XMLData { get { return XmlData; } }

	    private ScreenFacade _screenFacade;
	    /// <summary>
	    /// OnGUI draws through this facade, so set it before drawing begins.
	    /// </summary>
	    public void SetScreenFacade( ScreenFacade screenFacade )
	    {
	        _screenFacade = screenFacade;
	        Facades<ScreenFacade>.Register( screenFacade );
	    }

	    public void setup( KickStart _kickStart )
	    {
	        setKickStart( _kickStart );
	        XmlData = new XMLData();

	        XmlData.init();

	        createEvents();
	    }

	    /// <summary>
	    /// Both sign-in callbacks are StartTwo, so startup continues either way. The kickStart it
	    /// uses is stored by setup.
	    /// </summary>
	    public void setupTwo()
	    {
	        TreeItem rootItem = getItem( "facades.webServiceFacade" );
	        if( rootItem != null )
	        {
	            Facades<WebServiceFacade>.Register( ( WebServiceFacade )rootItem );
	            Facades<WebServiceFacade>.Instance.signIn( new WebServiceFacade.ReturnFunction( kickStart.StartTwo ), new WebServiceFacade.ReturnFunction(kickStart.StartTwo), false );
	        }
	        else
	        {
	            kickStart.StartTwo();
	        }
	    }

	    public void setKickStart( KickStart kickStart ) { FacadeManager.kickStart = kickStart; }

	    public override void init()
	    {
	        base.init();

	        return;
	    }

	    private void createEvents()
	    {
	        //onBundleWasLoaded
	        onBundleWasLoadedEvent = TreeItem.createTreeItem( "onBundleWasLoaded" );

	        // Each event is a tree item with an event name and a payload child, which the load
	        // handlers overwrite before each broadcast.
	        onBundleWasLoadedEvent.getItem( "event", CreationMode.Create ).Value.String = "onBundleWasLoaded";
	        onBundleWasLoadedEvent.getItem( "url", CreationMode.Create );

	        //onLevelWasLoaded
	        onLevelWasLoadedEvent = TreeItem.createTreeItem( "onLevelWasLoaded" );

	        onLevelWasLoadedEvent.getItem( "event", CreationMode.Create ).Value.String = "onLevelWasLoaded";
	        onLevelWasLoadedEvent.getItem( "level", CreationMode.Create );
	    }

	    private TreeItem onLevelWasLoadedEvent;
	    private TreeItem onBundleWasLoadedEvent;
	    private TreeItem preSaveEvent;
	    private TreeItem postSaveEvent;

	    public void OnGUI()
	    {
	        _screenFacade.onGUI();
	    }

	    public void quit()
	    {
	        // Saving needs both events assigned; otherwise quit does nothing.
	        if( preSaveEvent == null || postSaveEvent == null )
	        {
	            return;
	        }


	        // The save location and root name are read from children of the pre-save event.
	        string path = preSaveEvent.getItem( "location" ).Value.String;
	        string root = preSaveEvent.getItem( "root" ).Value.String;

	        IEnumerable<TreeItem> saveTreeItems = Instance.Value.Items;
	        foreach( TreeItem item in saveTreeItems )
	        {
	            item.dispatchEvent( preSaveEvent );
	        }

	        // Written with Override between the two broadcasts, so every child gets pre-save
	        // before and post-save after the write.
	        XmlData.saveTreeItemAsXML( FacadeManager.Instance, XmlOverlayType.Override, path, root );

	        foreach( TreeItem item in saveTreeItems )
	        {
	            item.dispatchEvent( postSaveEvent );
	        }
	    }

	    public void onLevelWasLoaded( int level )
	    {
	        // The same event item is reused, so it holds only the latest level.
	        onLevelWasLoadedEvent.getItem( "level" ).Value.Int = level;
	        IEnumerable<TreeItem> list = this.Value.Items;
	        int childCount = 0;
	        foreach( TreeItem child in list )
	        {
	            Debug.Log( "FacadeManager: OnlevelWasLoaded event passed to [" + ( child == null ? "NULL" : child.getId() ) + "]" );
	            child.receiveEvent( onLevelWasLoadedEvent );
	            ++childCount;
	        }
	        Debug.Log( "FacadeManager: Number of children [" + ( list == null ? "NULL!" : "" + childCount ) + "]" );
	    }

	    public void onBundleWasLoaded( string url, string error )
	    {
	        // A non-null error only logs. PostInit and the broadcast happen only on success, with
	        // PostInit first.
	        if( error != null )
	        {
	            Debug.LogWarning( error + " " + url );
	            return;
	        }
	        Debug.Log( "Bundle Load Complete: " + url );
	        kickStart.PostInit();

	        IEnumerable<TreeItem> list = this.Value.Items;
	        if( list != null )
	        {
	            onBundleWasLoadedEvent.getItem( "url" ).Value.String = url;
	            foreach( TreeItem child in list )
	            {
	                child.receiveEvent( onBundleWasLoadedEvent );
	            }
	        }
	    }
	}
}
