-- Schema of the game database: the tables of src/SQL. The schema "excel" is made and filled by the
-- data sync (src/Git/ExcelSQL.cs). Load it as role manager.
CREATE SCHEMA gamedb;

CREATE TABLE gamedb."user" (
    id serial PRIMARY KEY,
    uuid text,
    mail text,
    nickname text,
    gold int NOT NULL DEFAULT 0,
    free_cash int NOT NULL DEFAULT 0,
    pay_cash int NOT NULL DEFAULT 0
);

CREATE TABLE gamedb.deck_info (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    deck_type int NOT NULL,
    deck_unit0_id int NOT NULL,
    deck_unit1_id int NOT NULL,
    deck_unit2_id int NOT NULL,
    deck_unit3_id int NOT NULL,
    deck_unit4_id int NOT NULL,
    deck_unit5_id int NOT NULL,
    deck_unit6_id int NOT NULL,
    deck_unit7_id int NOT NULL,
    deck_unit8_id int NOT NULL
);

CREATE TABLE gamedb.deck_unit_info (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    unit_data_id int NOT NULL,
    equip0_id int NOT NULL,
    equip1_id int NOT NULL,
    equip2_id int NOT NULL,
    equip3_id int NOT NULL,
    equip4_id int NOT NULL,
    equip5_id int NOT NULL,
    exp int NOT NULL
);

CREATE TABLE gamedb.dynamic_data (
    id bigserial PRIMARY KEY,
    name text,
    value text
);

CREATE TABLE gamedb.equipment (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    equipment_data_id int NOT NULL,
    equip_unit int NOT NULL,
    rand_stats int NOT NULL
);

CREATE TABLE gamedb.etc_item (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    etc_item_data_id int NOT NULL,
    count int NOT NULL
);

CREATE TABLE gamedb.consumable_item (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    consumable_item_data_id int NOT NULL,
    count int NOT NULL
);

CREATE TABLE gamedb.reset_shop_item (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    reset_shop_item_data_id int NOT NULL,
    name text,
    shop_index int NOT NULL,
    buy_type int NOT NULL,
    buy int NOT NULL,
    reward int NOT NULL,
    buy_count int NOT NULL,
    count int NOT NULL,
    end_date timestamptz NOT NULL
);

CREATE TABLE gamedb.shop_item (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    shop_item_data_id int NOT NULL,
    buy_date timestamptz NOT NULL
);

CREATE TABLE gamedb.story_progress (
    id serial PRIMARY KEY,
    user_id int NOT NULL,
    story_data_id int NOT NULL,
    chapter_data_id int NOT NULL
);

-- Row 1 is the data version that the sync updates (AbstractGit.Push).
INSERT INTO gamedb.dynamic_data (id, name, value) VALUES
    (1, 'version', '1'),
    (2, 'defaultNick', 'Guest'),
    (3, 'nicknameCash', '100');
