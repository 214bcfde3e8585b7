using System;
using System.Collections.Generic;

using TelraNix.Bastille;
using TelraNix.Bastille.Editor;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Input;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Controls;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille
{
	/// <summary>
	/// Something that offers a cheat sheet. RefreshNeeded can be set from outside as well as read.
	/// </summary>
	internal interface ICheatSheetProvider
	{
		bool Highlight { get; }
		CheatSheet CheatSheet { get; }

		bool RefreshNeeded { get; set; }
	}

	public interface IContentService
	{
		ContentManager Content { get; }
	}

	/// <summary>
	/// An object driven by the EntityController held in MyController.
	/// </summary>
	public interface IControllable
	{
		EntityController MyController { get; set; }
		void HandleInput();
	}

	/// <summary>
	/// What actors can ask of the world: add actors, find a visible hero, use doors and find the
	/// room's exit.
	/// </summary>
	public interface IGameWorld
	{
		void AddActor(Actor actor);
		Creature GetHeroOnSamePlaneVisible(Creature lookingCreature);
		void TryEnterDoor(Door door, Creature creature);
		Actor GetRoomExit();

		GameState GameState { get; }
	}

	/// <summary>
	/// The idea here is to have an object that knows about the SpriteBatch 
	/// and how to draw stuff to the screen.
	/// </summary>
	public interface IGraphicsService
	{
		SpriteBatch SpriteBatch { get; }

		Texture2D LoadTexture(string assetName);
		void DrawTexture(Texture2D texture, Point position, SpriteLayers layer);

		void DrawSolidRectangle(Rectangle rect, Color drawColor, SpriteLayers layer);
		void DrawString(string text, Point tilePosition);
		void DrawString(string text, Fonts font, int px, int py, bool shadowed, Color color, bool centered);
		void DrawTinyString(string text, int x, int y, Color color);
		TextSprite CreateTextSprite(Fonts font);

		Sprite CreateSprite(TileIndex index);
        Sprite CreateCreatureSprite(TileIndex index);
		Sprite WhiteTile { get; }

		void BuildWindowTiles(List<Sprite> listToCreate, Rectangle areaInTiles, Color drawColor, int horizontalLineInterval);

		Sprite CreateParticle(TileIndex tileIndex);
		Sprite CreateRegionTile(int x, int y);
		Sprite CreateButtonIcon(Buttons button);

		/// <summary>
		/// Returns the width, in pixels, of a series of
		/// character sprites if they were printed. Text
		/// must be pure ASCII.. no fancy tabs/whitespace
		/// etc.
		/// </summary>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">Either Vinque or TinyFont</param>
		int GetStringWidthInPixels(string text, Fonts font);
    
		int TileSetID { get; set; }
		Color GetBackgroundColorForTileset(TileSets tileset);
	}

	public interface IKeyboardTextConsumer
	{
		void SetKeyboardText(string text);
	}

	public interface ILoopingSoundEmitter
	{
		bool IsMakingSound { get; }
		Sfx EmitterSound { get; }
	}

	/// <summary>
	/// Something on the grid that adds its own directions to a RailSystem. GridArea gives the cells
	/// it covers.
	/// </summary>
	public interface IRailProvider
	{
		Point GridPosition { get; }
		Rectangle GridArea { get; }
		
		void AddAvailableDirections(RailSystem railSystem);
	}

	/// <summary>
	/// RailProvider is set-only, so the rail system is handed to the consumer and never read back
	/// from it.
	/// </summary>
	public interface IRailConsumer
	{
		IRailSystem RailProvider { set; }
		Point GridPosition { get; }
	}

	/// <summary>
	/// Answers whether a car can go a given way and which way it goes next.
	/// </summary>
	public interface IRailSystem
	{
		bool CanMove(IRailConsumer car, Directions desiredDirection);

		Directions GetNextDirection(IRailConsumer car, Directions currentDirection);
	}

	/// <summary>
	/// Width and Height are separate members, not worked out here from the edges.
	/// </summary>
	public interface IRectangleProvider
	{
		float Left { get; }
		float Top { get; }
		float Right { get; }
		float Bottom { get; }
		float Width { get; }
		float Height { get; }
	}
    
	public interface ISoundEffectsService
	{
        /// <summary>
        /// pan sets where the sound sits between the left and right speakers.
        /// </summary>
        void PlaySoundEffect(Sfx sound, float pan);
	}

    public interface IStoryTextProvider
    {    
        string Text { get; }
		bool HasCustomText { get; }
		int Intensity { get; }
        bool Active { get; }         
        void Deactivate();
        int InstanceID { get; }
        Color CurrentColor { get; }
        
        //If text is still animating, call this to skip the animation and finish it completely.
        void MarkTextComplete();

        //What row the region tile should appear in. [0-2]
        int DrawRow { get; }
    }

    /// <summary>
    /// Story strings are keyed by instance ID, matching IStoryTextProvider.InstanceID.
    /// </summary>
    public interface IStoryTextRepository
    {
        /// <summary>
        /// Retrieves a string given its timing in the game.
        /// </summary>
        string GetStoryText(int instanceID);
    }

    /// <summary>
    /// Shows story text from the registered providers and from intro text. StoryTextActivated is
    /// raised when story text is activated.
    /// </summary>
    public interface IStoryTextService
	{
		event EventHandler StoryTextActivated;

        void HideText();
        Color ShaderColor { get; }
        bool IsShowingText { get; }
        /// <summary>
        /// The table is supplied separately from the providers, so text lookups depend on it being
        /// set.
        /// </summary>
        void SetStoryTable(IStoryTextRepository storyTextTable);
        void AddStoryProvider(IStoryTextProvider provider);
        void ClearTextProviders();
        void ShowIntroText(string text, int fadeInTime, int fadeOutTime);
		TextAnimator TextAnimator { get; }

        bool IntroTextAnimating { get; }
        bool Enabled { get; set; }
        bool DrawingUpperHalfOfScreen { get; }
	}

}
