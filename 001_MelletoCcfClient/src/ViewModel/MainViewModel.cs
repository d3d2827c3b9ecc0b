/*
 * Loads the board index for the main page. LoadForum requests "index.php" for type 0, parses the
 * reply into TechForumList, then requests it again for type 1 into LifeForumList, and finally
 * calls IsLogin. Because the second request is made inside the first callback, the two lists
 * always fill in that order. ParseForumList turns the index HTML into forums grouped by the
 * heading that precedes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Melleto.CcfClient.Common;
using Melleto.CcfClient.Model;
using System.Windows;
using Microsoft.Phone.Info;
using HtmlAgilityPack;

namespace Melleto.CcfClient.ViewModel
{
  public class MainViewModel : ViewBase
  {
    /// <summary>
    /// RandomUrl is still null during the first load. Concatenating null yields plain "index.php".
    /// </summary>
    public string RandomUrl { get; set; }

    private ObservableCollection<Group<ForumModel>> _techForumList;
    public ObservableCollection<Group<ForumModel>> TechForumList
    {
      get
      {
        return _techForumList;
      }
      set
      {
        _techForumList = value;
        RaisePropertyChanged("TechForumList");
      }
    }

    private ObservableCollection<Group<ForumModel>> _lifeForumList;
    public ObservableCollection<Group<ForumModel>> LifeForumList
    {
      get
      {
        return _lifeForumList;
      }
      set
      {
        _lifeForumList = value;
        RaisePropertyChanged("LifeForumList");
      }
    }

    public void LoadForum()
    {

      CcfInstance.Instance.GetHttpHtml(0, "index.php" + RandomUrl, (techLocation, techHtml) =>
      {
        // The reply is parsed with type 0 before the second request is made.
        TechForumList = ParseForumList(techHtml, 0);
        CcfInstance.Instance.GetHttpHtml(1, "index.php" + RandomUrl, (lifeLocation, lifeHtml) =>
        {
          LifeForumList = ParseForumList(lifeHtml, 1);
          // IsLogin runs only after both lists are set.
          IsLogin();
        });
      });

    }
    public MainViewModel()
    {
      // The load starts at construction, before any view can supply RandomUrl.
      LoadForum();
    }



    private ObservableCollection<Group<ForumModel>> ParseForumList(string s, int type)
    {
      List<ForumModel> list = new List<ForumModel>();

      HtmlDocument doc = new HtmlDocument();
      doc.LoadHtml(s);
      // Class values must match exactly. A div whose class is "titlebg extra" is skipped. Nodes
      // come back in document order, which the category tracking below depends on.
      var nodes = (from n in doc.DocumentNode.Descendants("div")
                   where n.Attributes != null && n.Attributes["class"] != null
                   && (n.Attributes["class"].Value == "oldwindowbg"
                     || n.Attributes["class"].Value == "newwindowbg"
                     || n.Attributes["class"].Value == "titlebg")
                   select n);

      string category = string.Empty;
      foreach (var node in nodes)
      {
        if (node.Attributes["class"].Value == "titlebg")
        {
          // Each titlebg heading becomes the category for every following forum until the next
          // heading.
          category = System.Net.HttpUtility.HtmlDecode(node.Element("a").InnerText.Trim());
        }
        else
        {
          // A matching div with no direct <a> child makes the attribute access below throw.
          var current = node.Element("a");
          var forum = new ForumModel();
          forum.Category = category;
          // For example, "forumdisplay.php?f=12" becomes the id "12". Forums listed before any
          // heading get an empty category.
          forum.Id = current.Attributes["href"].Value.Replace("forumdisplay.php?f=","");
          forum.Name = System.Net.HttpUtility.HtmlDecode(current.InnerText.Trim());
          forum.Type = type;
          list.Add(forum);
        }
      }

      // GroupBy keeps the order in which categories first appear. Two headings with the same text
      // merge into one group.
      return (from item in list
              group item by item.Category
                  into c
                  select new Group<ForumModel>(c.Key, c)).ToObservableCollection();

    }



  }
}
