/*
 * Draws a row of inactive dots centred on this object, with one active dot moved over them to mark
 * the current video.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class VideoIndicator : MonoBehaviour
{
  public GameObject activedot;
  public GameObject inactivedot;
  GameObject indicator;
  List<Vector3> positions;
  bool indicatorEnable;

  void Start()
  {
    positions = new List<Vector3>();
  }

  public void SetActiveDots(int dotnum)
  {
    indicatorEnable = false;
    float dotsize = 26f;
    float dotmargin = 30f;
    float dotapartsize = dotsize + dotmargin;
    // Dots are 56 units apart and centred on zero: with 3 dots, firstpos is -56, giving positions
    // -56, 0 and 56.
    float firstpos = -(dotapartsize / 2) * (dotnum - 1);
    for(int i = 0; i < dotnum; i++)
    {
      GameObject inModel = Instantiate(inactivedot);
      inModel.transform.SetParent(this.transform);
      float posx = firstpos + i * dotapartsize;
      inModel.transform.localPosition = new Vector3(posx, 0, 0);

      positions.Add(new Vector3(posx, 0, 0));
    }

    indicator = Instantiate(activedot);
    indicator.transform.SetParent(this.transform);
    // With dotnum 0 the list is empty, and this index throws ArgumentOutOfRangeException.
    indicator.transform.localPosition = positions[0];
    indicatorEnable = true;
  }

  public void SetIndicator(int id)
  {
    if(!indicatorEnable) { return; }
    // Ids outside the stored positions are ignored.
    if(id < 0 || id > positions.Count - 1) { return; }
    if(indicator != null) {
      indicator.transform.localPosition = positions[id];
    }
  }

  public void RemoveDots()
  {
    // Only the indicator reference and the positions are dropped; the dot objects stay as children
    // of this object.
    indicatorEnable = false;
    indicator = null;
    positions.Clear();
  }

  void Update()
  {

  }
}
