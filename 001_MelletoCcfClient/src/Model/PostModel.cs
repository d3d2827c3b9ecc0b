/*
 * Data holders for one parsed forum post. PostModel keeps an id, an int type, an author, an
 * HtmlModel of HtmlAgilityPack nodes and a list of AttachModel entries. Only PostModel raises
 * change notifications. AttachModel and HtmlModel are plain property bags, so editing a node list
 * or an attachment in place tells no listener anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Model
{
  public class AttachModel
  {
    public int Id { get; set; }
    public int ForumType { get; set; }
    public string Type { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
  }

  public class HtmlModel
  {
    public int ForumType { get; set; }
    public List<HtmlNode> HtmlList { get; set; }
  }

  public class PostModel : ModelBase
  {

    private int _type;
    private string _id;
    private string _author;
    private HtmlModel _html;
    private List<AttachModel> _attach;
    public string Id
    {
      get
      {
        return _id;
      }
      set
      {
        // Every PostModel setter brackets the store with ModelBase's Changing and Changed calls.
        // The string literal must match the property name. Both calls fire even when the new value
        // equals the old one.
        NotifyPropertyChanging("Id");
        _id = value;
        NotifyPropertyChanged("Id");
      }
    }

    public int Type
    {
      get
      {
        return _type;
      }
      set
      {
        NotifyPropertyChanging("Type");
        _type = value;
        NotifyPropertyChanged("Type");
      }
    }

    public HtmlModel Html
    {
      get
      {
        return _html;
      }
      set
      {
        NotifyPropertyChanging("Html");
        _html = value;
        NotifyPropertyChanged("Html");
      }
    }


    public List<AttachModel> Attach
    {
      get
      {
        return _attach;
      }
      set
      {
        NotifyPropertyChanging("Attach");
        _attach = value;
        NotifyPropertyChanged("Attach");
      }
    }

    public string Author
    {
      get
      {
        return _author;
      }
      set
      {
        NotifyPropertyChanging("Author");
        _author = value;
        NotifyPropertyChanged("Author");
      }
    }
  }
}
