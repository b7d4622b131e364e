/*
 * NavigableList adds a wrapping cursor to a List. WrapData bundles the chosen category, product,
 * language, test and mode with an XML list of question ids and the navigable question list.
 */
using RALBETO.Client.Models.Entities;
using RALBETO.Client.Models.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RALBETO.Client.ObviVan.BusinessLogic.VTool
{
  public class NavigableList<T> : List<T>
  {
    private int _current;

    public T Current
    {
      // The cursor is not adjusted when items are removed, so the indexer throws when the list is
      // empty or the cursor is past the end.
      get { return this[_current]; }
    }

    public void MoveNext()
    {
      // With Count 3 and the cursor at 2, it goes to 3 and wraps to 0.
      _current++;
      if (_current >= Count)
        _current = 0;
    }

    public void MovePrevious()
    {
      // Moving back from 0 wraps to Count - 1, which is -1 on an empty list.
      _current--;
      if (_current < 0)
        _current = Count - 1;
    }

    public void MoveFirst()
    {
      _current = 0;
    }

    public void MoveLast()
    {
      _current = Count - 1;
    }
  }

  public class WrapData
  {
    public WrapData()
    {
    }

    public WrapData(CategoryItem categoryValue, ProductItem productValue, short mode, TestItem testValue, LanguageItem languageValue, XElement questionIdsXml, NavigableList<IQuestion> questions = null)
    {
      CategoryValue = categoryValue;
      LanguageValue = languageValue;
      Mode = mode;
      ProductValue = productValue;
      QuestionIdsXml = questionIdsXml;
      Questions = questions;
      TestValue = testValue;
    }

    public List<int> QuestionIds
    {
      // Reparsed on every read. For <q id="5"/><q id="9"/> this gives [5, 9]. A non-integer id or
      // a null QuestionIdsXml throws.
      get { return QuestionIdsXml.Elements("q").Attributes("id").Select(e => int.Parse(e.Value)).ToList(); }
    }

    public CategoryItem CategoryValue { get; set; }

    public LanguageItem LanguageValue { get; set; }

    public short Mode { get; set; }

    public ProductItem ProductValue { get; set; }

    public XElement QuestionIdsXml { get; set; }

    public NavigableList<IQuestion> Questions { get; set; }

    public TestItem TestValue { get; set; }
  }
}
