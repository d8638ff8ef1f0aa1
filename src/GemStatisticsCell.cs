/*
 * One row of a gem tally, showing an entity icon, its point value, a count and their product.
 */
using Godot;

public class GemStatisticsCell : HBoxContainer
{
  public EntityImage EntityImage;
  public TextureRect EntityTextureRect;
  public Label CountLabel, ValueLabel, SumLabel;

  public int Value, Sum;

  public override void _Ready()
  {
    EntityImage = GetNode<EntityImage>("/root/App/EntityImage");
    EntityTextureRect = FindNode("EntityTextureRect", true, true) as TextureRect;
    CountLabel = FindNode("CountLabel", true, true) as Label;
    ValueLabel = FindNode("ValueLabel", true, true) as Label;
    SumLabel = FindNode("SumLabel", true, true) as Label;
  }

  public void SetEntity(int NewEntity)
  {
    EntityTextureRect.Texture = EntityImage.GetTile(NewEntity);
    // Sapphires, in walls or not, are worth 3, the butterfly 11 and all others 1.
    switch (NewEntity)
    {
      case Entity.SAPPHIRE:
      case Entity.SAPPHIRE_IN_WALL: Value = 3; break;
      case Entity.BUTTERFLY_UP: Value = 11; break;
      default: Value = 1; break;
    }
    ValueLabel.Text = string.Format("x {0}", Value);
  }

  /// <summary>
  /// SetEntity must run first because Sum uses Value; for example, 4 sapphires give 4 x 3 = 12.
  /// </summary>
  public void SetCount(int Count)
  {
    Sum = Count * Value;
    CountLabel.Text = Count.ToString();
    SumLabel.Text = Sum.ToString();
  }
}
