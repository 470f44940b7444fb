-- Deptdb: places in the department and the ways between them, one row per direction.
CREATE TABLE nodes (node int PRIMARY KEY, node_name nvarchar(50) NOT NULL);
CREATE TABLE edges (start_node int NOT NULL, end_node int NOT NULL, weight int NOT NULL);
INSERT INTO nodes (node, node_name) VALUES (1, 'Entrance'), (2, 'Office'), (3, 'Lab'), (4, 'Library'), (5, 'Lounge'), (6, 'Store'), (114, 'Hall');
-- Entrance to Lab costs 10 direct and 5 through the Hall; no way leads to the Store.
INSERT INTO edges (start_node, end_node, weight) VALUES
(1, 114, 2), (114, 1, 2), (114, 3, 3), (3, 114, 3), (1, 3, 10), (3, 1, 10),
(3, 2, 4), (2, 3, 4), (114, 4, 6), (4, 114, 6), (4, 5, 2), (5, 4, 2), (2, 5, 5), (5, 2, 5);
